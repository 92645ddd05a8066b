using System.Collections.Generic;
using System.Text.RegularExpressions;
using Mibeza;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The main UI for displaying multiple inputs.
/// </summary>
public class UserInputUI : MonoBehaviour
{
    [SerializeField]
    private GameObject inputPrefab;
    [SerializeField]
    private Transform holder;
    [SerializeField]
    private Button continueButton;

    private List<UserInputItem> userInputs = new List<UserInputItem>();

    /// <summary>
    /// Generate the holder with all the inputs
    /// </summary>
    /// <param name="inputs">The thing you are requesting</param>
    /// <param name="validationTypes">The validation rule</param>
    public void Populate(string[] inputs, TMP_InputField.CharacterValidation[] validationTypes)
    {
        // validationTypes must be at least as long as inputs or this throws.
        for (var i = 0; i < inputs.Length; i++)
        {
            var userInputItem = Instantiate(inputPrefab, holder).GetComponent<UserInputItem>();
            userInputItem.Init(inputs[i], validationTypes[i]);
            // Repeated calls add to the existing items instead of replacing them.
            userInputs.Add(userInputItem);
        }
    }

    /// <summary>
    /// Get the input values from the text fields
    /// </summary>
    /// <returns>An array containing the input field value in the order laid out on the dialog</returns>
    public string[] GetInputFieldValue()
    {
        // Values keep the order in which the items were created.
        var fieldValues = new string[userInputs.Count];
        for (var i = 0; i < userInputs.Count; i++)
        {
            fieldValues[i] = userInputs[i].GetInput();
        }

        return fieldValues;
    }

    /// <summary>
    /// Check if the inputs are valid
    /// </summary>
    /// <returns></returns>
    private bool ValidateInputs()
    {
        var isValid = true;

        //Check if all text fields are complete and valid
        foreach (var userInput in userInputs)
        {
            if (userInput.CheckInputValid() == false)
            {
                isValid = false;
            }
        }

        return isValid;
    }

    private void Update()
    {
        // Runs every frame, so the button follows edits at once; email fields also rerun the regex
        // each frame.
        continueButton.interactable = ValidateInputs();
    }
}

/// <summary>
/// An item prefab for a UI input field
/// </summary>
public class UserInputItem : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI header;
    [SerializeField]
    private TextMeshProUGUI message;
    [SerializeField]
    private TMP_InputField inputField;

    private TMP_InputField.CharacterValidation validation;
    private VRKeyboard vrKeyboard;

    private const string VALID_EMAIL_WARNING_ILOC_ID = "dialog/message/enterValidEmail";

    /// <summary>
    /// Initialise the Item with all the required information
    /// </summary>
    /// <param name="headerText">Text to display in the header</param>
    /// <param name="validationRule">Validation used for the text field</param>
    public void Init(string headerText, TMP_InputField.CharacterValidation validationRule)
    {
        header.text = headerText;
        inputField.characterValidation = validationRule;
        validation = validationRule;

        SetMessage("");

        // Adds a listener on each Init, so calling Init twice opens the keyboard twice.
        inputField.onSelect.AddListener(SetupVRKeyboard);
    }

    /// <summary>
    /// Get the input text field value
    /// </summary>
    /// <returns></returns>
    public string GetInput()
    {
        return inputField.text;
    }

    /// <summary>
    /// Check the user's input
    /// </summary>
    /// <returns></returns>
    public bool CheckInputValid()
    {
        if (validation == TMP_InputField.CharacterValidation.EmailAddress)
        {
            var regex = new Regex(@"^[\w\.\+\-]+@([a-zA-Z0-9\-]+\.)+[a-zA-Z]{2,}$");
            var match = !string.IsNullOrEmpty(inputField.text) && regex.Match(inputField.text).Success;

            SetMessage(match ? "" : Localisation.GetText(VALID_EMAIL_WARNING_ILOC_ID));

            return match;
        }

        // Other rules only require some text; character filtering is left to the input field.
        return !string.IsNullOrEmpty(inputField.text);
    }

    private void SetupVRKeyboard(string text)
    {
        if (AppSettings.Features.VR)
        {
            vrKeyboard = FindObjectOfType<VRKeyboard>();
            // Throws if there is no VRKeyboard in the scene.
            vrKeyboard.Open(inputField);
        }
    }

    /// <summary>
    /// Set the bottom message
    /// </summary>
    private void SetMessage(string text)
    {
        message.text = text;
    }
}
