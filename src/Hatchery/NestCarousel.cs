/*
 * Lets the player browse the hatchery's nests with a camera that moves between per-nest anchor
 * transforms. Awake registers the singleton, pairs child NestBehaviour components with
 * ControllerHatchery's nests by index, selects the first nest whose egg is ready to hatch, and
 * snaps the camera there. Update then eases the camera toward the selected nest's crafting or
 * overview anchor. Each selection change rescans the nests on either side for ready eggs to drive
 * the left and right indicators.
 */
using UnityEngine;

namespace Hatchery
{
    public class NestCarousel : MonoBehaviour
    {
        public static NestCarousel _pInstance { get; private set; }

        public int _pSelectedNestIndex
        {
            get { return _selectedNestIndex; }
            // The index is clamped to the behaviour array: with 5 nests, 7 becomes 4 and -2
            // becomes 0. The side indicators are recomputed only here, so egg state changes
            // elsewhere show up only after the next assignment.
            set
            {
                // Always clamped.
                _selectedNestIndex = Mathf.Clamp(value, 0, _nests.Length - 1);

                // Update indication state.
                _shouldIndicateLeft  = HasEggsReadyToHatchToSideOfCurrentIndex(lookToLeft: true);
                _shouldIndicateRight = HasEggsReadyToHatchToSideOfCurrentIndex(lookToLeft: false);
            }
        }

        public int _pNumberOfNests
        {
            get { return _nests.Length; }
        }

        private NestBehaviour _pSelectedNestBehaviour
        {
            get { return _nests?[_pSelectedNestIndex]; }
        }

        public Nest _pSelectedNest
        {
            get { return _pSelectedNestBehaviour?._pNest; }
        }

        public bool _pShouldIndicateLeft
        {
            // The indicator stays hidden while ControllerFtue._pFtueActive is true, whatever the
            // scan found.
            get { return _shouldIndicateLeft && !ControllerFtue._pFtueActive; }
        }

        public bool _pShouldIndicateRight
        {
            get { return _shouldIndicateRight && !ControllerFtue._pFtueActive; }
        }

        protected void Awake()
        {
            _pInstance = this;

            // _nests must be filled before the selection is set, because the index setter clamps
            // against its length.
            _nests = gameObject.GetComponentsInChildren<NestBehaviour>();

            // Bind all nests.
            for (int i = 0, len = Mathf.Min(ControllerHatchery._pInstance._pNumNests, _nests.Length); i < len; ++i)
            {
                // Only the first min(nest count, behaviour count) behaviours get a nest. Any extra
                // behaviours keep a null _pNest, and camera targeting skips them.
                _nests[i]._pNest = ControllerHatchery._pInstance.GetNest(i);
            }

            // Start at the first egg ready.
            // DELETABLE:TUTORIAL
            {
                int tutorialOverrideIndex = ControllerHatchery._pInstance._pIndexOfFirstNestWithEggReadyToHatch;
                // A value of -1 means no egg is ready, so the selection falls back to the first
                // nest.
                _pSelectedNestIndex = (tutorialOverrideIndex == -1 ? 0 : tutorialOverrideIndex);
            }

            // Set camera pos and rot immediately.
            if (TryGetTargetCameraPosAndRot(out Vector3 pos, out Quaternion rot))
            {
                // Snapping here stops the camera from easing in from its scene position on the
                // first frame.
                _camera.transform.position = pos;
                _camera.transform.rotation = rot;
            }
        }

        protected void OnDestroy()
        {
            _pInstance = null;

            // Unbind all nests during cleanup.
            for (int i = 0, len = Mathf.Min(ControllerHatchery._pInstance._pNumNests, _nests.Length); i < len; ++i)
            {
                _nests[i]._pNest = null;
            }
        }

        protected void Update()
        {
            // Animate camera pos and rot.
            if (TryGetTargetCameraPosAndRot(out Vector3 pos, out Quaternion rot))
            {
                // The camera moves toward the target through MathHelper.LambdaApproach with
                // CAMERA_EASE_LAMBDA, so a selection change glides instead of jumping.
                _camera.transform.position = MathHelper.LambdaApproach(_camera.transform.position, pos, CAMERA_EASE_LAMBDA);
                _camera.transform.rotation = MathHelper.LambdaApproach(_camera.transform.rotation, rot, CAMERA_EASE_LAMBDA);
            }
        }

        private bool TryGetTargetCameraPosAndRot(out Vector3 pos, out Quaternion rot)
        {
            if (_pSelectedNestBehaviour?._pNest == null)
            {
                pos = default;
                rot = default;
                return false;
            }

            Transform cam = _pSelectedNestBehaviour._pNest._pIsInCraftingMode
                          ? _pSelectedNestBehaviour._pCamPos_Crafting
                          : _pSelectedNestBehaviour._pCamPos_Overview;

            pos = cam.position;
            rot = cam.rotation;
            return true;
        }

        private bool HasEggsReadyToHatchToSideOfCurrentIndex(bool lookToLeft)
        {
            int dir = lookToLeft ? -1 : 1;

            // Clamped to things we actually have behaviours for.
            int len = System.Math.Min(ControllerHatchery._pInstance._pNumNests, _nests.Length);

            // Look for eggs ready to hatch.
            int index = _pSelectedNestIndex + dir;
            // The scan starts next to the selection and walks outward. With index 2 and 5 nests,
            // it checks 3 and 4 to the right, or 1 and 0 to the left. It reads
            // ControllerHatchery's nests, not the behaviours.
            while (index >= 0 && index < len)
            {
                if (ControllerHatchery._pInstance.GetNest(index)._pEgg != null
                    && ControllerHatchery._pInstance.GetNest(index)._pEgg._pState == Egg.eState.READY_TO_HATCH)
                {
                    return true;
                }

                index += dir;
            }

            return false;
        }

        private const float CAMERA_EASE_LAMBDA = 0.1f;

        [SerializeField] private Camera _camera;

        private bool _shouldIndicateLeft;
        private bool _shouldIndicateRight;
        private NestBehaviour[] _nests;
        private int _selectedNestIndex;
    }
}
