using Mibeza.Animation;
using Mibeza.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Mibeza.Startup
{
    public static partial class MainScene
    {
        /// <summary>
        /// Content and modules: the pause button and its controller, the user's documents (none
        /// until fetched), the slides manager with the screen it puts a deck on and the recorder of
        /// the slides shown during a recording, the error handler
        /// with its bank (every code that the program raises, and E900 for an unknown one), and
        /// the animation manager that skipping and leaving interrupt.
        /// </summary>
        static partial void AddContent(Transform root, Transform canvas)
        {
            var pause = Views.Add<PauseController>(canvas, "Pause");
            var button = Views.Button(pause.transform, "PauseButton", Localisation.GetText("pause/button"));
            Views.Add<Image>(button.transform, "Icon");
            Views.Set(pause, "pauseButton", button);
            Views.Set(pause, "pauseSprite", new Sprite());
            Views.Set(pause, "playSprite", new Sprite());

            root.GetComponentInChildren<DocumentManager>(true).userDocumentsOnServer = new UserDocument[0];
            var slides = Views.Add<SlidesManager>(root, "SlidesManager");
            var screen = Views.Prefab("SlideScreen").AddComponent<Canvas>();
            Views.Add<RawImage>(screen.transform, "targetRawImage");
            Views.Set(slides, "canvasTemplate", screen);
            Views.Add<PlayerSlidesRecorder>(root, "SlidesRecorder");

            if (!root.GetComponentInChildren<ErrorHandlingManager>(true))
                Views.Add<ErrorHandlingManager>(root, "ErrorHandlingManager").errorBank = Errors();
            if (!root.GetComponentInChildren<AnimationManager>(true))
                Views.Add<AnimationManager>(root, "AnimationManager");
        }

        /// <summary>
        /// The error bank: each code of ErrorConsts, whose popup's one button (labelled by the
        /// term unity_errors/{code}/customButtonLabel) runs what the caller passes.
        /// </summary>
        static ErrorBank Errors()
        {
            var bank = ScriptableObject.CreateInstance<ErrorBank>();
            foreach (var field in typeof(ErrorConsts).GetFields())
                bank.customErrors.Add(new ErrorBank.Error { ID = (string)field.GetValue(null), ErrorButton = ErrorButtonType.Custom });
            return bank;
        }
    }
}
