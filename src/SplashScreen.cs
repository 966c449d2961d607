/*
 * Shows a splash image chosen by system language, waits two seconds, then loads the "Main" scene
 * while staying alive across the load. The static Hide destroys it and unloads unused assets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SplashScreen : MonoBehaviour
{
    [SerializeField] private RawImage _image;

    private const string _textureResourcePathDefault = "SplashScreen_Image";

    private readonly Dictionary<SystemLanguage, string> _language2TextureResourcePath =
        new Dictionary<SystemLanguage, string>
        {
            {SystemLanguage.Russian, "SplashScreen_Image_RU"}
        };

    static SplashScreen Instance { get; set; }

    IEnumerator Start()
    {
        Instance = this;
        // The splash survives the scene change and stays until Hide is called.
        DontDestroyOnLoad(this);

        // Russian uses its own texture resource; every other language falls back to the default
        // one.
        _image.texture = Resources.Load<Texture2D>(_language2TextureResourcePath.TryGetValue(Application.systemLanguage, out var imagePath) ? imagePath : _textureResourcePathDefault);

        yield return new WaitForSeconds(2f);
        SceneManager.LoadScene("Main");
    }

    public static void Hide()
    {
        if (Instance != null)
        {
            Destroy(Instance.gameObject);
            // Run after the destroy so the splash texture can be released once nothing references
            // it.
            Resources.UnloadUnusedAssets();
        }
    }
}
