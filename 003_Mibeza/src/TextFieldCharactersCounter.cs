/*
 * Counts how many characters are left in a TMP text before a maximum, ignoring zero-width spaces,
 * and can write that count to a second text. Both public methods strip U+200B from the watched
 * text itself before counting, so calling them changes that field. DisplayCharactersLeftMessage
 * uses the colours, strings and outputHolder that only the longer constructor sets.
 * GetCharactersLeft also works with the shorter constructor.
 */
using System;
using UnityEngine;
using TMPro;
using System.Linq;
using Mibeza;
using Mibeza.Utility;

public class TextFieldCharactersCounter
{
    private Color defaultColor;
    
    public Color DefaultColor
    {
        get { return defaultColor; }
        set { defaultColor = value; }
    }
    
    private Color warningColor;
    
    public Color WarningColor
    {
        get { return warningColor; }
        set { warningColor = value; }
    }
    
    [SerializeField]
    private TMP_Text textToWatch;

    private int maxCharactersLength;

    private int currentTextLength;

    private int charactersLeft;

    [SerializeField]
    private TMP_Text outputHolder;

    private string outputHolderIntroString;

    private string outputHolderTooLongString;
    
    public TextFieldCharactersCounter(TMP_Text textToWatch, int maxCharactersLength, TMP_Text outputHolder, string outputHolderIntroString, string outputHolderTooLongString, Color defaultColor, Color warningColor)
    {
        this.textToWatch = textToWatch;
        this.maxCharactersLength = maxCharactersLength;
        this.outputHolder = outputHolder;
        this.outputHolderIntroString = outputHolderIntroString;
        this.outputHolderTooLongString = outputHolderTooLongString;
        this.DefaultColor = defaultColor;
        this.WarningColor = warningColor;
    }

    public TextFieldCharactersCounter(TMP_Text textToWatch, int maxCharactersLength)
    {
        this.textToWatch = textToWatch;
        this.maxCharactersLength = maxCharactersLength;
    }

    public int GetCharactersLeft()
    {
        // Writes the text back without zero-width spaces, which also changes what the field shows.
        textToWatch.text = textToWatch.text.Replace("\u200B", "");

        // Negative when over the limit: with a maximum of 100 and 105 visible characters, this
        // gives -5.
        charactersLeft = maxCharactersLength - GetVisibleTextLength(textToWatch.text);
        return charactersLeft;
    }

    public void DisplayCharactersLeftMessage()
    {
        // calculate how many characters there are left
        textToWatch.text = textToWatch.text.Replace("\u200B", "");
        
        charactersLeft = maxCharactersLength - GetVisibleTextLength(textToWatch.text);
        
        // With -5, the warning colour is used and the text reads the intro string, then "-5.",
        // then the too-long string. With 0 or more, only the intro string and the count are shown.
        outputHolder.color = (charactersLeft < 0) ? warningColor : defaultColor;
        outputHolder.text = (charactersLeft < 0) ? $"{outputHolderIntroString} {charactersLeft}. {outputHolderTooLongString}" : $"{outputHolderIntroString} {charactersLeft}.";
    }

    private int GetVisibleTextLength(string text)
    {
        // Counts UTF-16 chars, so a character outside the Basic Multilingual Plane counts as two.
        return text.Where(c => c != '\u200B').Count();

    }
}
