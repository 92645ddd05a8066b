using System.Collections.Generic;
using Mibeza.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mibeza.Startup
{
    public static partial class MainScene
    {
        /// <summary>
        /// The account: the dialogs of CommonUIManager that the class pre-join shows (the learner
        /// picker, and the name and email entry for self-enrolment), placed for the user by the
        /// manager's PositionForUser.
        /// </summary>
        static partial void AddAccount(Transform root, Transform canvas)
        {
            var commonUI = canvas.GetComponentInChildren<CommonUIManager>(true);
            commonUI.gameObject.AddComponent<PositionForUser>();
            Views.Set(commonUI, "uiOptions", new List<CommonUIManager.UIOptions>
            {
                new CommonUIManager.UIOptions { popupType = CommonUIManager.UIType.Selection, dialogUIPrefab = Selection() },
                new CommonUIManager.UIOptions { popupType = CommonUIManager.UIType.UserInput, dialogUIPrefab = UserInput() },
            });
        }

        /// <summary>
        /// A dialog prefab of CommonUIManager: DialogUI on its root with its title, description
        /// and three buttons.
        /// </summary>
        static GameObject CommonDialog(string name)
        {
            var prefab = Views.Prefab(name);
            prefab.AddComponent<CanvasGroup>();
            var dialog = prefab.AddComponent<DialogUI>();
            Views.Text(prefab.transform, "Title");
            Views.Text(prefab.transform, "Description");
            for (int i = 0; i < 3; i++)
                Views.Button(prefab.transform, "Button" + (i + 1), "", dialog.ButtonClicked, i);
            return prefab;
        }

        /// <summary>
        /// The learner picker: a page of toggles, one a learner, confirmed by the first button.
        /// </summary>
        static GameObject Selection()
        {
            var prefab = CommonDialog("Selection");
            var selection = prefab.AddComponent<SelectionUI>();
            var toggle = Views.Prefab("Learner");
            toggle.AddComponent<Toggle>();
            Views.Text(toggle.transform, "Label");
            var page = Views.Prefab("LearnerPage");
            page.AddComponent<CanvasGroup>();
            var pages = Views.Object("Pages", prefab.transform).transform;
            Views.Set(selection, "togglePrefab", toggle);
            Views.Set(selection, "pagePrefab", page);
            Views.Set(selection, "holder", pages);
            Views.Set(selection, "maxPerPage", 6);
            Views.Set(selection, "pagination", ContentSelectionPrefabs.Pagination(prefab.transform, pages));
            Views.Set(selection, "selectConfirmButton", prefab.transform.Find("Button1").GetComponent<Button>());
            return prefab;
        }

        /// <summary>
        /// The entry of a name and an email: an input field a line, each with its header and the
        /// message that asks for a valid address, submitted by the first button.
        /// </summary>
        static GameObject UserInput()
        {
            var prefab = CommonDialog("UserInput");
            var input = prefab.AddComponent<UserInputUI>();
            var item = Views.Prefab("Input");
            var userInputItem = item.AddComponent<UserInputItem>();
            var field = Views.Add<TMP_InputField>(item.transform, "Field");
            Views.Set(userInputItem, "inputField", field);
            Views.Set(userInputItem, "header", Views.Text(field.transform, "Header"));
            Views.Set(userInputItem, "message", Views.Text(item.transform, "Message"));
            Views.Set(input, "inputPrefab", item);
            Views.Set(input, "holder", Views.Object("Inputs", prefab.transform).transform);
            Views.Set(input, "continueButton", prefab.transform.Find("Button1").GetComponent<Button>());
            return prefab;
        }
    }
}
