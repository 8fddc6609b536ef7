using System.Text.RegularExpressions;
using UnityEngine;
using TMPro;

//--------------------------------------------------------------------------------------------------------
//  RTL_fix:
//          Auto-fix to show the Hebrew characters properly
//--------------------------------------------------------------------------------------------------------
internal static class RTLChecker
{
    //The variable to store the previous text
    static string previousText = "";

    /// <summary>
    /// Static and shared by every text checked. LTRFont is taken from the first text passed in and
    /// used for all later ones.
    /// </summary>
    private static TMP_FontAsset RTLFont;
    private static TMP_FontAsset LTRFont;

    /// <summary>
    /// Check if the tmp text is in Hebrew (RTL)
    /// </summary>
    /// <param name="tmp"> The TextMeshProUGUI You are checking</param>
    public static void CheckIfRTL(this TextMeshProUGUI tmp)
    {
        //If the Font is null
        if (!LTRFont)               LTRFont = tmp.font;
        //If the RTL Font is null
        if (!RTLFont)               RTLFont = Resources.Load<TMP_FontAsset>("fonts/SuezOne-Regular SDF");

        //If the text is not empty
        if (!tmp.text.Equals(""))
        {
            previousText = tmp.text;
            
            // Acts only when the Hebrew-letter test disagrees with the current RTL flag. Because
            // AutoAlignText mirrors the alignment, repeated calls on the same language never flip
            // it back. Empty text changes nothing.
            if (!Regex.IsMatch(tmp.text, "[א-ת]") && tmp.isRightToLeftText)
            {
                //Set Right-to-Left to false
                tmp.isRightToLeftText = false;
                //If not, set the correct AutoAlignText
                //I'm putting the font manually because the names are too close and innaccurate
                tmp.font = LTRFont;
                AutoAlignText(tmp);
            }
            else if (Regex.IsMatch(tmp.text, "[א-ת]") && !tmp.isRightToLeftText)
            {
                //Set Right-to-Left to true
                tmp.isRightToLeftText = true;
                tmp.font = RTLFont;
                AutoAlignText(tmp);
            }
        }
    }

    /// <summary>
    /// Auto-aligne the text right or left, depending on the text Language (Hebrew or English)
    /// </summary>
    /// <param name="tmp"> The TextMeshProUGUI You are checking</param>
    private static void AutoAlignText(TextMeshProUGUI tmp)
    {
        // Only the six left and right alignments are mirrored. Centered, justified and other
        // alignments stay unchanged.
        switch (tmp.alignment)
        {
            case TextAlignmentOptions.BottomRight:
                tmp.alignment = TextAlignmentOptions.BottomLeft;
                break;
            case TextAlignmentOptions.BottomLeft:
                tmp.alignment = TextAlignmentOptions.BottomRight;
                break;

            case TextAlignmentOptions.MidlineRight:
                tmp.alignment = TextAlignmentOptions.MidlineLeft;
                break;
            case TextAlignmentOptions.MidlineLeft:
                tmp.alignment = TextAlignmentOptions.MidlineRight;
                break;

            case TextAlignmentOptions.TopRight:
                tmp.alignment = TextAlignmentOptions.TopLeft;
                break;
            case TextAlignmentOptions.TopLeft:
                tmp.alignment = TextAlignmentOptions.TopRight;
                break;
        }
    }
}
