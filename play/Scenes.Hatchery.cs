// The hatchery's scenes ("EggHatchery", "EggMaker", "Nursery") and the intro video's, as the start builds them.
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Play
{
    public static partial class Scenes
    {
        static void BuildEggHatchery() => HatcheryScenes.BuildHatchery(false);
        static void BuildEggMaker() => HatcheryScenes.BuildHatchery(true);
        static void BuildNursery() => HatcheryScenes.BuildNursery();
        static void BuildIntroVideo() => HatcheryScenes.BuildIntroVideo();

        /// <summary>The builders of these scenes, with their small helpers kept apart from the other scenes' ones.</summary>
        static class HatcheryScenes
        {
            /// <summary>Nest views in the hatchery's carousel: as many as the shipped data's "Max Nests In Hatchery".</summary>
            const int NEST_VIEWS = 4;

            /// <summary>Rarity tags, one a rarity (COMMON..LEGENDARY), indexed by GameDefines.eRarity.</summary>
            static readonly string[] RARITY_TAGS = { "TagCommon", "TagUncommon", "TagRare", "TagEpic", "TagLegendary" };

            /// <summary>
            /// The hatchery ("EggHatchery"; ScreenHelper then shows ScreenHatchery), or the same hatchery opened at the egg
            /// maker ("EggMaker"): there the hatchery screen is the scene's first screen, so ScreenHelper shows
            /// ScreenEggMaker over it and the egg maker goes back to it once the egg is crafted. It holds the nests in
            /// their carousel with the camera it eases between them, and the UI with the hatchery and egg maker screens,
            /// their tutorial layer and the popups they open.
            /// </summary>
            internal static void BuildHatchery(bool openAtEggMaker)
            {
                var camera = MainCamera(new Vector3(0f, 4f, -8f), Vector3.zero);
                BuildNests(camera);

                var ui = BuildUI();
                Screen<ScreenBaseProject>(ui, ScreenHelper.LOADING_SCREEN_NAME);
                var hatchery = BuildScreenHatchery(ui);
                BuildScreenEggMaker(ui);
                TutorialLayer(ui);
                BuildPurchasePopups(ui);
                if (openAtEggMaker) Set(ui.GetComponent<ScreenFacade>(), "_firstScreen", hatchery);
            }

            /// <summary>
            /// The nests side by side, each with its two camera points and its crafting (dust) egg; the carousel is added
            /// once its nest views exist, as it binds them in its Awake.
            /// </summary>
            static void BuildNests(Camera camera)
            {
                var carousel = new GameObject("NestCarousel");
                for (int i = 0; i < NEST_VIEWS; i++)
                {
                    var nest = Add<Hatchery.NestBehaviour>("Nest" + i, carousel.transform);
                    nest.transform.localPosition = new Vector3(i * 10f, 0f, 0f);
                    Set(nest, "_camPosOverview", Point("CamPosOverview", nest.transform, new Vector3(0f, 4f, -8f), Vector3.zero));
                    Set(nest, "_camPosCrafting", Point("CamPosCrafting", nest.transform, new Vector3(0f, 2f, -3.5f), new Vector3(0f, 1f, 0f)));

                    var dustEgg = Add<DustEggBehaviour>("DustEgg", nest.transform);
                    dustEgg.transform.localPosition = new Vector3(0f, 1f, 0f);
                    Set(dustEgg, "_colorLove", new Color(1f, 0.35f, 0.45f));
                    Set(dustEgg, "_colorHappiness", new Color(1f, 0.8f, 0.2f));
                    Set(dustEgg, "_colorSilliness", new Color(0.35f, 0.6f, 1f));
                    Set(dustEgg, "_renderer", dustEgg.gameObject.AddComponent<MeshRenderer>());
                    Set(nest, "_dustEgg", dustEgg);
                }
                Set(carousel.AddComponent<Hatchery.NestCarousel>(), "_camera", camera);
            }

            /// <summary>The hatchery screen: one panel a state (BUY_NEST, CREATE_EGG, GROW_EGG, HATCHED, in that order) and the way to the other locations.</summary>
            static ScreenHatchery BuildScreenHatchery(Transform ui)
            {
                var screen = Screen<ScreenHatchery>(ui, "ScreenHatchery");
                var t = screen.transform;
                Set(screen, "_canvasGroup", screen.gameObject.AddComponent<CanvasGroup>());

                var panels = new[] { "PanelBuyNest", "PanelCreateEgg", "PanelGrowEgg", "PanelHatched" };
                var panelObjects = new GameObject[panels.Length];
                var panelGroups = new CanvasGroup[panels.Length];
                for (int i = 0; i < panels.Length; i++)
                {
                    panelGroups[i] = Add<CanvasGroup>(panels[i], t);
                    panelObjects[i] = panelGroups[i].gameObject;
                }
                Set(screen, "_gameObjectUIPanel", panelObjects);
                Set(screen, "_canvasGroupUIPanel", panelGroups);

                // BUY_NEST
                var buy = panelObjects[0].transform;
                Btn(screen, "_btnBuyNest", buy, screen.OnBtnBuyNest, "_animBtnBuyNest");
                Part<TextMeshProUGUI>(screen, "_txtBuyNestCost", buy);

                // CREATE_EGG: from dust, or (kept hidden by the screen) from an ad limited by its pips.
                var create = panelObjects[1].transform;
                var fromDust = PartObject(screen, "_goCreateEggFromDust", create);
                var createEgg = Btn(screen, "_btnCreateEgg", fromDust.transform, screen.OnBtnCreateEgg, "_animBtnCreateEgg");
                Part<TextMeshProUGUI>(screen, "_txtCostEggBtn", createEgg.transform);
                Part<TextMeshProUGUI>(screen, "_txtCostEgg", create);
                var fromAd = PartObject(screen, "_goCreateEggFromAd", create);
                AdPips(screen, "_limitedAdPipsBuyEgg", fromAd.transform, "LA_BE_");

                // GROW_EGG: the hatch and nurture timers, nurture, hatch now for gems, from an ad, or for free once ready.
                var grow = panelObjects[2].transform;
                Part<Slider>(screen, "_sliderTimer", grow);
                Part<TextMeshProUGUI>(screen, "_txtTimer", grow);
                Part<Slider>(screen, "_sliderNurture", grow);
                Part<TextMeshProUGUI>(screen, "_txtNurtureTime", grow);
                Btn(screen, "_btnNurture", grow, screen.OnBtnNurture, "_animBtnNurture");
                var hatch = Btn(screen, "_btnHatch", grow, screen.OnBtnHatch, "_animBtnHatch");
                hatch.gameObject.AddComponent<CanvasGroup>();
                Part<TextMeshProUGUI>(screen, "_txtHatchCost", hatch.transform);
                Part<TextMeshProUGUI>(screen, "_txtHatchTimeReduction", hatch.transform);
                var hatchFromAd = Btn(screen, "_btnHatchFromAd", grow, screen.OnBtnHatchFromAd, "_animBtnHatchFromAd");
                AdPips(screen, "_limitedAdPipsHatchEgg", hatchFromAd.transform, "LA_HE_");
                Btn(screen, "_btnHatchFinal", grow, screen.OnBtnHatchFinal, "_animBtnHatchFinal");
                Set(screen, "_gameObjectTag", Children(grow, RARITY_TAGS));

                // HATCHED: the new nomball, or the shards of a duplicate and its progress to the next level.
                var hatched = panelObjects[3].transform;
                Part<TextMeshProUGUI>(screen, "_txtNomballName", hatched);
                Part<TextMeshProUGUI>(screen, "_txtNomballDescription", hatched);
                Part<TextMeshProUGUI>(screen, "_txtCollectNomball", hatched);
                Set(screen, "_gameObjectTag_Hatched", Children(hatched, RARITY_TAGS));
                Btn(screen, "_btnSendToNursery", hatched, screen.OnBtnSendToNursery, "_animBtnSendToNursery");
                var collect = Btn(screen, "_btnCollectShards", hatched, screen.OnBtnCollectShards, "_animBtnCollectShards");
                Part<Image>(screen, "_imgNomballCollectBtn", collect.transform);
                var duplicate = Part<Transform>(screen, "_transDuplicate", hatched);
                var bar = Part<Transform>(screen, "_transBarProgress", duplicate);
                Part<Image>(screen, "_imgNomballBarProgress", bar);
                Part<TextMeshProUGUI>(screen, "_txtBarProgress", bar);
                Part<RectTransform>(screen, "_transBarFill", bar).sizeDelta = new Vector2(20f, 24f);
                Set(screen, "_barWidthMin", 20f);
                Set(screen, "_barWidthMax", 220f);

                // Scrolling the nests, the arrows pointing at eggs ready elsewhere, and the other locations.
                Set(screen, "_imgArrowL", Btn(screen, "BtnLeft", t, screen.OnBtnLeft).gameObject.AddComponent<Image>());
                Set(screen, "_imgArrowR", Btn(screen, "BtnRight", t, screen.OnBtnRight).gameObject.AddComponent<Image>());
                Part<Image>(screen, "_imgIndicatorArrowL", t);
                Part<Image>(screen, "_imgIndicatorArrowR", t);
                Btn(screen, "BtnForest", t, screen.OnBtnForest);
                Btn(screen, "BtnEggMaker", t, screen.OnBtnEggMaker);
                Set(screen, "_nurseryContent", Btn(screen, "BtnNursery", t, screen.OnBtnNursery).gameObject.AddComponent<ItemWithNewContent>());
                return screen;
            }

            /// <summary>The egg maker: the dust, the three ingredient buttons held down to add clicks, their stacked bars, craft and exit.</summary>
            static void BuildScreenEggMaker(Transform ui)
            {
                var screen = Screen<ScreenEggMaker>(ui, "ScreenEggMaker");
                var t = screen.transform;
                Set(screen, "_canvasGroup", screen.gameObject.AddComponent<CanvasGroup>());
                Part<TextMeshProUGUI>(screen, "_txtDust", t);
                // Held down, each button adds one ingredient a play of its pulse animation; its trigger tells the screen of the press and the release.
                var handlers = new (UnityAction<BaseEventData> down, UnityAction<BaseEventData> up)[]
                {
                    (screen.onPointerDownLove, screen.onPointerUpLove), (screen.onPointerDownHappiness, screen.onPointerUpHappiness),
                    (screen.onPointerDownSilliness, screen.onPointerUpSilliness),
                };
                var ingredients = new[] { ("Love", "L"), ("Happiness", "H"), ("Silliness", "S") };
                for (int i = 0; i < ingredients.Length; i++)
                {
                    var (ingredient, cost) = ingredients[i];
                    var button = Part<Button>(screen, "_btn" + ingredient, t);
                    var pulse = button.gameObject.AddComponent<Animation>();
                    pulse.clip = new AnimationClip { name = "EggMakerIngredientPulse", length = 0.15f };
                    Set(screen, "_animBtn" + ingredient, pulse);
                    Part<TextMeshProUGUI>(screen, "_txtCost" + cost, button.transform);
                    var trigger = button.gameObject.AddComponent<EventTrigger>();
                    var down = new EventTrigger.Entry { eventID = EventTriggerType.PointerDown };
                    down.callback.AddListener(handlers[i].down);
                    var up = new EventTrigger.Entry { eventID = EventTriggerType.PointerUp };
                    up.callback.AddListener(handlers[i].up);
                    trigger.triggers.Add(down);
                    trigger.triggers.Add(up);
                }
                var craft = Btn(screen, "_btnCraft", t, screen.OnBtnCraft, "_animBtnCraft");
                craft.interactable = false;
                Btn(screen, "BtnExit", t, screen.OnBtnExit, "_animBtnExit");
                var bars = Part<RectTransform>(screen, "_transBarsContainer", t);
                bars.sizeDelta = new Vector2(60f, 300f);
                Part<RectTransform>(screen, "_transBarLove", bars).sizeDelta = new Vector2(60f, 1f);
                Part<RectTransform>(screen, "_transBarHappiness", bars).sizeDelta = new Vector2(60f, 1f);
                Part<RectTransform>(screen, "_transBarSilliness", bars).sizeDelta = new Vector2(60f, 1f);
                Btn(screen, "BtnForest", t, screen.OnBtnForest);
                Btn(screen, "BtnHatchery", t, screen.OnBtnHatchery);
                Btn(screen, "BtnNursery", t, screen.OnBtnNursery);
            }

            /// <summary>
            /// The popups of a gem or ad spend: no ad to show, too few gems (with its gem bundle offer), and the store's
            /// answers to that offer (offline, purchase failed).
            /// </summary>
            static void BuildPurchasePopups(Transform ui)
            {
                var noAdvert = Screen<Screen_NoAdvert>(ui, "Screen_NoAdvert");
                Set(noAdvert, "_canvasGroup", noAdvert.gameObject.AddComponent<CanvasGroup>());
                Btn(noAdvert, "BtnClaim", noAdvert.transform, noAdvert.BtnClaimPressed, "_btnClaimAnim");

                var gems = Screen<Screen_GemPurchasePopup>(ui, "Screen_GemPurchasePopup");
                Set(gems, "_canvasGroup", gems.gameObject.AddComponent<CanvasGroup>());
                Btn(gems, "BtnBuy", gems.transform, gems.BtnBuy, "_btnBuyAnim");
                Btn(gems, "BtnClose", gems.transform, gems.BtnClose, "_btnCloseAnim");

                var offline = Screen<Screen_OfflinePopup>(ui, "Screen_OfflinePopup");
                Set(offline, "_canvasGroupFastGifts", offline.gameObject.AddComponent<CanvasGroup>());
                Btn(offline, "BtnClose", offline.transform, offline.CloseOfflinePanel_OnClick, "_animationButton");

                var failed = Screen<Screen_PurchaseFailPopup>(ui, "Screen_PurchaseFailPopup");
                Set(failed, "_canvasGroup", failed.gameObject.AddComponent<CanvasGroup>());
                Btn(failed, "BtnClose", failed.transform, failed.OnBtnClose, "_animationButton");
            }

            /// <summary>
            /// The nursery: its controller with the nomball prefab, the arrival path and the spots of the evolve parade,
            /// the camera points its camera mods use, the main camera they drive, and the nursery screen with the popups of a gem spend.
            /// </summary>
            internal static void BuildNursery()
            {
                var camera = MainCamera(new Vector3(0f, 9f, -12f), Vector3.zero);
                Set(camera.gameObject.AddComponent<ControllerCamera>(), "_camera", camera);

                var camData = Add<CameraData>("CameraData");
                camData._startPosAndOri = Point("StartPosAndOri", camData.transform, new Vector3(0f, 9f, -12f), Vector3.zero);
                camData._anchorPos = Point("AnchorPos", camData.transform, new Vector3(0f, 8f, -11f), Vector3.zero);
                camData._evolvePos = Point("EvolvePos", camData.transform, new Vector3(3f, 4f, -1f), new Vector3(0f, 1f, 4.5f));
                camData._arrivePos = Point("ArrivePos", camData.transform, new Vector3(0f, 5f, -20f), new Vector3(0f, 0f, -10f));

                // New nomballs walk in from the edge of the clearing, then each goes to its spot (by its index).
                var arrival = Add<ArrivalData>("ArrivalData");
                arrival._pathIntoNursery = new[]
                {
                    Point("PathStart", arrival.transform, new Vector3(0f, 0f, -14f)),
                    Point("PathMiddle", arrival.transform, new Vector3(0f, 0f, -10f)),
                    Point("PathEnd", arrival.transform, new Vector3(0f, 0f, -5f)),
                };
                var spots = new[] { new Vector3(-3f, 0f, -2f), new Vector3(3f, 0f, -2f), new Vector3(-2f, 0f, 1f), new Vector3(2f, 0f, 1f), new Vector3(0f, 0f, -1f), new Vector3(-4f, 0f, 2f) };
                arrival._destinations = new Transform[spots.Length];
                for (int i = 0; i < spots.Length; i++) arrival._destinations[i] = Point("Destination" + i, arrival.transform, spots[i]);

                var nursery = Add<ControllerNursery>("ControllerNursery");
                Set(nursery, "_prefabNomball", NomballTemplate());
                Set(nursery, "_camData", camData);
                Set(nursery, "_arrivalData", arrival);
                Set(nursery, "_transGameplayArea", Point("GameplayArea", nursery.transform, Vector3.zero));
                var crystal = Point("DarkCrystal", nursery.transform, new Vector3(0f, 0f, 6f));
                Set(nursery, "_transDarkCrystal", crystal);
                Set(nursery, "_pfxZapper", Add<ParticleSystem>("Zapper", crystal));
                Set(nursery, "_transEvolve", Point("Evolve", nursery.transform, new Vector3(0f, 0f, 3.5f)));
                Set(nursery, "_transEvolveQueue", Point("EvolveQueue", nursery.transform, new Vector3(2f, 0f, 2f)));

                var ui = BuildUI();
                Screen<ScreenBaseProject>(ui, ScreenHelper.LOADING_SCREEN_NAME);
                var screen = Screen<ScreenNursery>(ui, "ScreenNursery");
                Set(screen, "_canvasGroup", screen.gameObject.AddComponent<CanvasGroup>());
                var notice = PartObject(screen, "_upgradeNotice", screen.transform);
                Set(screen, "_upgradeNoticeAnim", notice.AddComponent<Animation>());
                Part<TextMeshProUGUI>(screen, "_upgradeLevelText", notice.transform);
                Btn(screen, "BtnForest", screen.transform, screen.OnBtnForest, "_animBtnForest");
                Btn(screen, "BtnHatchery", screen.transform, screen.OnBtnHatchery, "_animBtnHatchery");
                var finish = Btn(screen, "_btnFinishEvolution", screen.transform, screen.OnBtnFinishEvolution);
                Part<TextMeshProUGUI>(screen, "_txtFinishEvolutionCost", finish.transform);
                BuildPurchasePopups(ui);
                TutorialLayer(ui);
            }

            /// <summary>
            /// The nomball prefab, kept inactive: its data, visual, moves and logic, the ball's and the walker's
            /// animators, and one object a growth state (ball, toddler, child, adult) that the visual shows by level.
            /// </summary>
            static ActorLogicNomball NomballTemplate()
            {
                var go = new GameObject("Nomball");
                go.SetActive(false);
                Set(go.AddComponent<ActorDataNomball>(), "_accel", 4f);
                var visual = go.AddComponent<ActorVisualNomball>();
                var moves = go.AddComponent<MovementSystemBase>();
                var logic = go.AddComponent<ActorLogicNomball>();
                var ball = Add<Animator>("AnimsNomball", go.transform);
                var walker = Add<Animator>("AnimsNommie", go.transform);
                Set(visual, "_animsNomball", ball);
                Set(visual, "_animsNommie", walker);
                Set(visual, "_goState", new[]
                {
                    Child("Ball", ball.transform), Child("Toddler", walker.transform), Child("Child", walker.transform), Child("Adult", walker.transform),
                });
                Set(moves, "_animatorOwner", ball);
                return logic;
            }

            /// <summary>The intro video: its screen shows itself once the scene has loaded, with the skip button.</summary>
            internal static void BuildIntroVideo()
            {
                var ui = BuildUI();
                Screen<ScreenBaseProject>(ui, ScreenHelper.LOADING_SCREEN_NAME);
                var screen = Screen<ScreenIntroVid>(ui, "ScreenIntroVid");
                Set(screen, "_canvasGroup", screen.gameObject.AddComponent<CanvasGroup>());
                Set(screen, "_btnSkip", Btn(screen, "BtnSkip", screen.transform, screen.BtnSkip, "_animBtnSkip").gameObject);
            }

            /********************************************************************************
                Small helpers of these scenes
            ********************************************************************************/

            /// <summary>The scene's main camera (tagged MainCamera), at the position and looking at the point.</summary>
            static Camera MainCamera(Vector3 position, Vector3 lookAt)
            {
                var camera = Add<Camera>("Main Camera");
                camera.tag = "MainCamera";
                camera.transform.position = position;
                camera.transform.LookAt(lookAt);
                return camera;
            }

            static GameObject Child(string name, Transform parent)
            {
                var go = new GameObject(name);
                go.transform.SetParent(parent, false);
                return go;
            }

            static GameObject[] Children(Transform parent, string[] names) => System.Array.ConvertAll(names, n => Child(n, parent));

            /// <summary>A point of the scene (an empty object) at the local position, facing the (local) point when one is given.</summary>
            static Transform Point(string name, Transform parent, Vector3 localPosition, Vector3? lookAt = null)
            {
                var t = Child(name, parent).transform;
                t.localPosition = localPosition;
                if (lookAt.HasValue) t.LookAt(parent.TransformPoint(lookAt.Value));
                return t;
            }

            /// <summary>The readable object name of a part: the field's name without its underscore, capitalised ("_btnHatch" is "BtnHatch").</summary>
            static string PartName(string field) => field.StartsWith("_") ? char.ToUpperInvariant(field[1]) + field.Substring(2) : field;

            /// <summary>A child object holding T (a transform: the object's own), set into the owner's field.</summary>
            static T Part<T>(Component owner, string field, Transform parent) where T : Component
            {
                var go = Child(PartName(field), parent);
                var part = typeof(Transform).IsAssignableFrom(typeof(T)) ? (T)(Component)go.transform : go.AddComponent<T>();
                Set(owner, field, part);
                return part;
            }

            static GameObject PartObject(Component owner, string field, Transform parent)
            {
                var go = Child(PartName(field), parent);
                Set(owner, field, go);
                return go;
            }

            /// <summary>
            /// A button whose click calls the screen's method, as the scene's button naming it does; a name starting
            /// with '_' is the owner's field of the button, animField the owner's field of the button's animation.
            /// </summary>
            static Button Btn(Component owner, string name, Transform parent, UnityAction onClick, string animField = null)
            {
                var button = Child(PartName(name), parent).AddComponent<Button>();
                button.onClick.AddListener(onClick);
                if (name.StartsWith("_")) Set(owner, name, button);
                if (animField != null) Set(owner, animField, button.gameObject.AddComponent<Animation>());
                return button;
            }

            /// <summary>The pips of a limited rewarded ad, saved under the key: an inactive pip template that one pip an allowed ad is cloned from.</summary>
            static void AdPips(Component owner, string field, Transform parent, string saveKey)
            {
                var pips = Part<LimitedAdPips>(owner, field, parent);
                Set(pips, "_saveKey", saveKey);
                var pip = Add<Pip>("Pip", pips.transform);
                pip.gameObject.SetActive(false);
                Set(pip, "_goOn", Child("On", pip.transform));
                Set(pip, "_goOff", Child("Off", pip.transform));
                Set(pips, "_pipTemplate", pip);
            }
        }
    }
}
