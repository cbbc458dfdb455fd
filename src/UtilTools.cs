/*
 * Static helpers that text box event handlers call to keep input within bounds: spaces are
 * stripped, the text is checked as a number or as a weighted length, and bad input is undone.
 * Three helpers roll back to the last accepted text, which is kept in a static field, one field
 * per helper, so every text box passed to the same helper shares it. The two TextChanged helpers
 * instead remove just the characters that the change added, using the change's offset and length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;

namespace OTAP
{
    public class UtilTools
    {
        /// <summary>
        /// Fallback for RangeTextBoxInput, replaced by each value that passes; it starts as "1".
        /// </summary>
        private static String _contactId = "1";
        /// <summary>
        /// 从min 到 max
        /// </summary>
        /// <param name="textbox"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        public static void RangeTextBoxInput(TextBox textbox, int min, int max)
        {
            try
            {
                textbox.Text = textbox.Text.Replace(" ", "");

                if (textbox.Text == "")
                {
                    return;
                }

                // int.Parse throws on text that is not an int or lies outside int's range, and the
                // catch then restores _contactId. Example with min 1 and max 16 after "7" was
                // accepted: typing "20" sets the box back to "7".
                int tempvalue = int.Parse(textbox.Text);
                if (tempvalue < min || tempvalue > max)
                {
                    textbox.Text = _contactId;
                }

                _contactId = textbox.Text;
            }
            catch (Exception)
            {
                textbox.Text = _contactId;
            }
        }

        /// <summary>
        /// Last text that fit within maxLength, shared by every box passed to LimitTextInputLength.
        /// </summary>
        private static string tempInput;
        /// <summary>
        /// 限制文本框输入长度
        /// </summary>
        /// <param name="textbox"></param>
        /// <param name="maxLength"></param>
        public static void LimitTextInputLength(TextBox textbox, int maxLength)
        {
            try
            {
                // Weighted length: a character counts 2 if it takes more than one byte in
                // Encoding.Default, otherwise 1, so "ab" plus two such characters counts 6.
                int strlen = 0;//if include 中文
                for (int i = 0; i < textbox.Text.Length; i++)
                {
                    byte[] tempString = Encoding.Default.GetBytes(textbox.Text.Substring(i, 1));
                    if (tempString.Length > 1)
                    {
                        strlen += 2;
                    }
                    else
                    {
                        strlen++;
                    }
                }
                if (strlen <= maxLength)
                {
                    tempInput = textbox.Text;
                }
                // When over the limit, the box reverts to the last text that fit, so the whole
                // change that pushed it over is dropped.
                if (strlen > maxLength)
                {
                    textbox.Text = tempInput;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fallback for OnlyIntTextBoxInput, starting at "100" and shared by every box it is used
        /// on.
        /// </summary>
        private static String tempText = "100";
        /// <summary>
        /// 输入只能为数字
        /// </summary>
        /// <param name="textbox"></param>
        public static void OnlyIntTextBoxInput(TextBox textbox)
        {
            try
            {
                textbox.Text = textbox.Text.Replace(" ", "");
                if (textbox.Text == "")
                {
                    return;
                }
                // Parsed only to test the text; a failure jumps to the catch, which restores
                // tempText.
                int.Parse(textbox.Text);
                tempText = textbox.Text;
            }
            catch (Exception)
            {
                textbox.Text = tempText;
            }
        }

        /// <summary>
        /// 使用TextChnage,只能改变输入值
        /// </summary>
        /// <param name="textBox"></param>
        /// <param name="e"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        public static void LimitTextBoxInput(TextBox textBox, TextChangedEventArgs e, int min, int max)
        {
            try
            {
                if (textBox.Text.Contains(" "))
                {
                    textBox.Text = textBox.Text.Replace(" ", "");
                    // Replacing the text moves the caret, so it is put back at the end.
                    textBox.SelectionStart = textBox.Text.Length;
                }
                if (textBox.Text == "")
                {
                    return;
                }
                TextChange[] change = new TextChange[e.Changes.Count];
                e.Changes.CopyTo(change, 0);

                // Only the first change in the event is examined, and only insertions are checked;
                // deletions pass through.
                int offset = change[0].Offset;
                if (change[0].AddedLength > 0)
                {
                    int tempvalue = 0;
                    if (!int.TryParse(textBox.Text, out tempvalue))
                    {
                        // Rejected typing is undone by removing just the added characters, leaving
                        // the earlier text; deletions are never reverted, so the box can hold a
                        // value below min. So can typing, while one more digit may still bring a
                        // positive value into range.
                        textBox.Text = textBox.Text.Remove(offset, change[0].AddedLength);
                        textBox.Select(offset, 0);
                    }
                    else if ((tempvalue < min && (tempvalue <= 0 || tempvalue > max / 10)) || tempvalue > max)
                    {
                        textBox.Text = textBox.Text.Remove(offset, change[0].AddedLength);
                        textBox.Select(offset, 0);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 使用TextChnage,只能改变输入值
        /// </summary>
        /// <param name="textBox"></param>
        /// <param name="e"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        public static void LimitTextBoxInputDouble(TextBox textBox, TextChangedEventArgs e, int min, int max)
        {
            try
            {
                if (textBox.Text.Contains(" "))
                {
                    textBox.Text = textBox.Text.Replace(" ", "");
                    textBox.SelectionStart = textBox.Text.Length;
                }
                if (textBox.Text == "")
                {
                    return;
                }
                TextChange[] change = new TextChange[e.Changes.Count];
                e.Changes.CopyTo(change, 0);

                int offset = change[0].Offset;
                if (change[0].AddedLength > 0)
                {
                    double tempvalue = 0;
                    if (!Double.TryParse(textBox.Text, out tempvalue))
                    {
                        textBox.Text = textBox.Text.Remove(offset, change[0].AddedLength);
                        textBox.Select(offset, 0);
                    }
                    else if ((tempvalue < min && (tempvalue <= 0 || tempvalue * 10 > max)) || tempvalue > max)
                    {
                        textBox.Text = textBox.Text.Remove(offset, change[0].AddedLength);
                        textBox.Select(offset, 0);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
