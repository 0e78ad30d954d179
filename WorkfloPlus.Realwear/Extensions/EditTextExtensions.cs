/*
 * Helpers that place an EditText's cursor after its last character, optionally right after
 * replacing the text.
 */
using Android.Text;
using Android.Widget;

namespace WorkfloPlus.Realwear.Extensions
{
    public static class EditTextExtensions
    {
        public static void SetText(this EditText textView, string text, bool setCursorToEnd = true)
        {
            textView.Text = text;

            if (setCursorToEnd)
            {
                var textLength = textView.Length();
                // Selecting at the text length, e.g. 5 for "hello", gives an empty selection after
                // the final character.
                textView.SetSelection(textLength);
            }
        }

        public static void SetCursorToEnd(this EditText textView)
        {
            var textLength = textView.Length();
            textView.SetSelection(textLength);
        }
    }
}
