/*
 * Drives an on-screen keypad that edits one ItemCommonInfo value in one of three modes chosen by
 * the item's ValueType: time (two parts), hexadecimal, or normal decimal, with a 16-toggle bit
 * mode layered on normal items. The constructor fixes the mode, key labels, length limit and
 * starting text, then computes ValueSet once. The keypad commands Click, BitClick and AllClick
 * edit whichever TextBox Loaded or MouseClick last stored in TextBoxInput, so one of those must
 * run before a key press. Keyboard input is filtered by the TextInput commands, and each text
 * change reruns GetValueSet, which turns the mode's text properties into ValueSet, scaled by the
 * item's DecimalPoint, or NaN when the entry cannot be used.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DesktopApp.Properties;
using TalvilioDBase;
using TalvilioDBase.Helpers;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using TextBox = System.Windows.Controls.TextBox;

namespace DesktopApp.ViewModels.UserControls
{
    public partial class TenKeyViewModel : ObservableObject
    {
        /// <summary>
        /// 項目基本設定構造体
        /// </summary>
        [ObservableProperty]
        private ItemCommonInfo _item;

        /// <summary>
        /// 現在値を表示
        /// </summary>
        [ObservableProperty]
        private string _currentValue = string.Empty;

        /// <summary>
        /// 設定範囲を表示
        /// </summary>
        [ObservableProperty]
        private string _currentRange = string.Empty;

        /// <summary>
        /// 時間タイプフラグ
        /// </summary>
        [ObservableProperty]
        private bool _timeType;

        /// <summary>
        /// 時間タイプの第1文字目
        /// </summary>
        [ObservableProperty]
        private string _timeValue1 = string.Empty;

        /// <summary>
        /// 時間タイプの第2文字目
        /// </summary>
        [ObservableProperty]
        private string _timeValue2 = string.Empty;

        /// <summary>
        /// ヘックスタイプフラグ
        /// </summary>
        [ObservableProperty]
        private bool _hexType;

        /// <summary>
        /// ヘックスタイプの文字列
        /// </summary>
        [ObservableProperty]
        private string _hexValue = string.Empty;

        /// <summary>
        /// 通常タイプフラグ
        /// </summary>
        [ObservableProperty]
        private bool _normalType = true;

        /// <summary>
        /// 通常タイプの文字列
        /// </summary>
        [ObservableProperty]
        private string _normalValue = string.Empty;

        /// <summary>
        /// 小数点表示
        /// </summary>
        [ObservableProperty]
        private bool _isDP;

        /// <summary>
        /// 小数点表示文字
        /// </summary>
        [ObservableProperty]
        private string? _strDP = ".";

        /// <summary>
        /// 符号表示
        /// </summary>
        [ObservableProperty]
        private bool _isMINUS;

        /// <summary>
        /// 符号表示文字
        /// </summary>
        [ObservableProperty]
        private string? _strMINUS = "+/-";

        /// <summary>
        /// ビットキー
        /// </summary>
        [ObservableProperty]
        private bool _bitKey;

        /// <summary>
        /// ビットキー値
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<bool> _bitKeyValue;

        /// <summary>
        /// ビットキー有効
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<bool> _bitKeyEnable;

        /// <summary>
        /// 全ビット有効
        /// </summary>
        [ObservableProperty]
        private bool _isAllBitKey;

        /// <summary>
        /// 文字キー
        /// </summary>
        [ObservableProperty]
        private bool _charKey = true;


        /// <summary>
        /// The TextBox that keypad presses and typed-input checks act on; it stays null until
        /// Loaded or MouseClick assigns it, and every editing method dereferences it.
        /// </summary>
        public TextBox? TextBoxInput;
        /// <summary>
        /// Character limit for keypad and typed entry, set in the constructor: 2 for time, 4 for
        /// hex, 10 for ValueType 7 and 6 for other normal items.
        /// </summary>
        private int MaxLength;
        /// <summary>
        /// Result of GetValueSet: the entry scaled to an integer by 10^DecimalPoint, -1 when both
        /// time fields are "--", or NaN when the entry cannot be used.
        /// </summary>
        public double ValueSet = double.NaN;

        public TenKeyViewModel(ItemCommonInfo item)
        {
            Item = item;
            CurrentValue = item.DisplayValue + item.Unit;
            // Shows the item's limits in display units: with DecimalPoint 1, MinValue 0 and
            // MaxValue 1000 the ends read "0.0" and "100.0". An end is blank when it is NaN or
            // long.MinValue.
            CurrentRange = $"{CustomFormatter(item.DecimalPoint, item.MinValue)} {Resources.tenKeyLabeTo} {CustomFormatter(item.DecimalPoint, item.MaxValue)}";

            // Mode flags come from ValueType: 3 is time, 1 is hex, any other value is normal.
            // BitKey only turns the character keys off, and its bit state is built only inside the
            // normal branch.
            TimeType = item.ValueType == 3;
            BitKey = item.ValueType == (int)ItemType.BitEnumerate;
            CharKey = !BitKey;
            NormalType = item.ValueType == 3 || item.ValueType == 1 ? false : true;
            HexType = item.ValueType == 1;

            if (TimeType)
            {
                // In time mode the sign key is relabelled "--"; pressing it fills the field with
                // "--", which GetValueSet reads specially.
                MaxLength = 2;
                IsDP = false;
                StrDP = ".";
                IsMINUS = true;
                StrMINUS = "--";

                // An empty DisplayValue starts both fields at "--", which GetValueSet turns into
                // -1.
                if (string.IsNullOrEmpty(item.DisplayValue))
                {
                    TimeValue1 = "--";
                    TimeValue2 = "--";
                }
                else
                {
                    double value = 0;
                    // DisplayValue is split into whole sixties and remainder: 125 gives "2" and
                    // "5". If it does not parse, both fields stay empty and GetValueSet yields
                    // NaN.
                    if (double.TryParse(item.DisplayValue, out value))
                    {
                        TimeValue1 = $"{Math.Floor(value / 60)}";
                        TimeValue2 = $"{value % 60}";
                    }
                }
            }
            else if (NormalType)
            {
                if (item.ValueType == 7)
                {
                    MaxLength = 10;
                }
                else
                {
                    MaxLength = 6;
                }

                // The decimal key is shown only when the item has decimal places, and the sign key
                // only when MinValue is negative.
                IsDP = item.DecimalPoint != 0;
                StrDP = ".";
                IsMINUS = item.MinValue < 0;
                StrMINUS = "+/-";
                NormalValue = item.DisplayValue ?? "";

                if (BitKey)
                {
                    BitKeyValue = new ObservableCollection<bool>();
                    BitKeyEnable = new ObservableCollection<bool>();

                    // Mask for the all-bits toggle: with MinValue 0 and MaxValue 7 it is 7, so
                    // IsAllBitKey is true only when bits 0 to 2 are all set in Value.
                    long allBitsMask = item.MaxValue - item.MinValue;

                    int sum = 0;
                    // Builds one enable flag and one state flag for each of bits 0 to 15. A bit
                    // larger than MaxValue is disabled: with MaxValue 5, bits 0 to 2 (values 1, 2
                    // and 4) are enabled and bit 3 (value 8) onward are not.
                    for (int i = 0; i < 16; i++)
                    {
                        int bit = 1 << i;

                        if (bit > item.MaxValue)
                        {
                            BitKeyEnable.Add(false);
                        }
                        else
                        {
                            sum |= bit;
                            if (sum > item.MaxValue + bit)
                            {
                                BitKeyEnable.Add(false);
                            }
                            else
                            {
                                BitKeyEnable.Add(true);
                            }
                        }
                        // Each bit's state comes from the item's current Value, whether or not the
                        // bit is enabled.
                        BitKeyValue.Add((bit & item.Value) == bit);
                    }

                    IsAllBitKey = (item.Value & allBitsMask) == allBitsMask;
                }
            }
            else if (HexType)
            {
                // Hex mode reuses the decimal and sign key slots as the letters E and F; Click
                // sends those labels to InputChar as hex digits, not to InputDP or InputSign.
                MaxLength = 4;
                IsDP = true;
                StrDP = "E";
                IsMINUS = true;
                StrMINUS = "F";
                HexValue = item.DisplayValue ?? "";
            }
            // Computes ValueSet for the starting text so it holds a result before any edit.
            GetValueSet();
        }

        [RelayCommand]
        private void Click(object sender)
        {
            // Labels become one character: the multi-character keys get W, X, Y and Z, which lie
            // outside 0–9 and A–F, so they never clash with digit or hex keys; other labels use
            // their first character.
            if (sender is string label)
            {
                char key = '\0';

                if (label.Equals("+/-"))
                {
                    key = 'Z';
                }
                else if (label.Equals("--"))
                {
                    key = 'W';
                }
                else if (label.Equals("DEL"))
                {
                    key = 'X';
                }
                else if (label.Equals("CE"))
                {
                    key = 'Y';
                }
                else
                {
                    key = label.ToCharArray()[0];
                }

                // "+/-" and "--" both go to InputSign. A label whose first character is not a
                // digit, A–F or "." falls through and does nothing.
                switch (key)
                {
                    case 'W':
                    case 'Z':
                        InputSign();
                        break;
                    case 'X':
                        DeleteChar();
                        break;
                    case 'Y':
                        ClearAll();
                        break;
                    case '.':
                        InputDP();
                        break;
                    case >= '0' and <= '9':
                    case >= 'A' and <= 'F':
                        InputChar(key);
                        break;
                }
            }
        }

        [RelayCommand]
        private void BitClick(object sender)
        {
            if (sender is ToggleButton toggleButton)
            {
                if (toggleButton.Content is string label)
                {
                    // The bit index is read from the digits in the button's text, so a label
                    // holding 12 gives bit 12; with no digits the parse fails and bit 0 is used.
                    ushort bitIndex = 0;
                    ushort.TryParse(new string(label.Where(char.IsNumber).ToArray()), out bitIndex);

                    double value = 0;
                    // Edits NormalValue as a whole number: with "5", checking bit 1 gives 7 and
                    // unchecking bit 0 gives 4. Text that does not parse counts as 0, and the int
                    // cast drops any fraction. BitKeyValue is not touched here; only GetValueSet
                    // rebuilds it from the value.
                    double.TryParse(NormalValue, out value);

                    int sum = (int)value;

                    if (toggleButton.IsChecked == true)
                    {
                        sum |= 1 << bitIndex;
                    }
                    else
                    {
                        sum &= ~(1 << bitIndex);
                    }

                    NormalValue = sum.ToString();
                }
            }
        }

        [RelayCommand]
        private void AllClick(object sender)
        {
            if (sender is ToggleButton toggleButton)
            {
                if (BitKey)
                {
                    // Checking sets every enabled bit and replaces the value with their sum, e.g.
                    // 7 when bits 0 to 2 are enabled; unchecking clears the enabled toggles and
                    // writes 0. Disabled bits are never included, so any set in the old value are
                    // dropped either way.
                    int sum = 0;

                    if (toggleButton.IsChecked == true)
                    {
                        for (int i = 0; i < 16; i++)
                        {
                            if (BitKeyEnable[i])
                            {
                                sum |= 1 << i;
                                if (BitKeyEnable[i])
                                {
                                    BitKeyValue[i] = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < 16; i++)
                        {
                            if (BitKeyEnable[i])
                            {
                                BitKeyValue[i] = false;
                            }
                        }
                    }
                    NormalValue = sum.ToString();
                }
            }
        }

        private void InputChar(char key)
        {
            // A key is accepted when it will replace a selection or the text is below MaxLength;
            // with MaxLength 6, text "123456" and no selection, the key is ignored and the caret
            // moves to the end.
            if (TextBoxInput.SelectionLength > 0 || TextBoxInput.Text.Length < MaxLength)
            {
                int cursorPosition = TextBoxInput.CaretIndex;

                if (TextBoxInput.SelectionLength > 0)
                {
                    TextBoxInput.SelectedText = key.ToString();
                }
                else
                {
                    TextBoxInput.Text = TextBoxInput.Text.Insert(cursorPosition, key.ToString());
                }

                // The caret goes one past the stored position, so keys pressed in a row stay in
                // order.
                TextBoxInput.CaretIndex = cursorPosition + 1;
            }
            else
            {
                TextBoxInput.CaretIndex = TextBoxInput.Text.Length;
            }

            TextBoxInput.Focus();
        }

        private void InputDP()
        {
            // A selection is deleted first, so the point lands where the selection was.
            if (TextBoxInput.SelectionLength > 0)
            {
                TextBoxInput.SelectedText = string.Empty;
            }

            int cursorPosition = TextBoxInput.CaretIndex;

            // Only one point is allowed: "12" with the caret at 1 becomes "1.2", while text
            // already holding "." is left unchanged. Empty text becomes "0." with the caret after
            // the point.
            if (!string.IsNullOrEmpty(TextBoxInput.Text))
            {
                if (!TextBoxInput.Text.Contains("."))
                {
                    TextBoxInput.Text = TextBoxInput.Text.Insert(cursorPosition, ".");
                    TextBoxInput.CaretIndex = cursorPosition + 1;
                }
            }
            else
            {
                TextBoxInput.Text = "0.";
                TextBoxInput.CaretIndex = 2;
            }
            TextBoxInput.Focus();
        }

        private void InputSign()
        {
            // In time mode the field is replaced by "--" and selected, so the next digit key or
            // keystroke overwrites it.
            if (TimeType)
            {
                TextBoxInput.Text = StrMINUS;
                TextBoxInput.SelectAll();
            }
            else
            {
                // Otherwise the key toggles a minus: with no "-" one is inserted at the start, and
                // with one present every "-" is removed, so "12" becomes "-12" and back. A
                // selection containing "-" always removes it.
                if (TextBoxInput.SelectionLength > 0)
                {
                    if (TextBoxInput.SelectedText.IndexOf("-") >= 0)
                    {
                        TextBoxInput.Text = TextBoxInput.Text.Replace("-", "");
                    }
                    else
                    {
                        if (TextBoxInput.Text.IndexOf("-") == -1)
                        {
                            TextBoxInput.Text = TextBoxInput.Text.Insert(0, "-");
                        }
                        else
                        {
                            TextBoxInput.Text = TextBoxInput.Text.Replace("-", "");
                        }
                    }
                    TextBoxInput.SelectedText = string.Empty;
                }
                else
                {
                    if (TextBoxInput.Text.IndexOf("-") == -1)
                    {
                        TextBoxInput.Text = TextBoxInput.Text.Insert(0, "-");
                    }
                    else
                    {
                        TextBoxInput.Text = TextBoxInput.Text.Replace("-", "");
                    }
                }
                TextBoxInput.CaretIndex = TextBoxInput.Text.Length;
            }

            TextBoxInput.Focus();
        }

        /// <summary>
        /// This is the DEL key. It removes the selection or the single character before the caret.
        /// </summary>
        private void DeleteChar()
        {
            // The selection is removed and the caret is put back where the selection began.
            if (TextBoxInput.SelectionLength > 0)
            {
                int cursorPosition = TextBoxInput.SelectionStart;
                TextBoxInput.SelectedText = string.Empty;
                TextBoxInput.CaretIndex = cursorPosition;
                TextBoxInput.Focus();
            }
            else
            {
                // Removes the character before the caret: "123" with the caret at 2 becomes "13"
                // with the caret at 1. With the caret at 0 nothing is removed.
                if (TextBoxInput.Text.Length > 0 && TextBoxInput.CaretIndex > 0)
                {
                    int cursorPosition = TextBoxInput.CaretIndex;
                    TextBoxInput.Text = TextBoxInput.Text.Substring(0, cursorPosition - 1) +
                                        TextBoxInput.Text.Substring(cursorPosition);
                    TextBoxInput.CaretIndex = cursorPosition - 1;
                    TextBoxInput.Focus();
                }
                else if ((TextBoxInput.Text.Length == 0) && (TextBoxInput.CaretIndex == 0))
                {
                    TextBoxInput.CaretIndex = 0;
                    TextBoxInput.Focus();
                }
            }
            TextBoxInput.CaretIndex = TextBoxInput.CaretIndex;
        }

        /// <summary>
        /// This is the CE key. It clears the whole entry.
        /// </summary>
        private void ClearAll()
        {
            if (TextBoxInput.SelectionLength > 0)
            {
                TextBoxInput.SelectedText = string.Empty;
            }
            // The text is left empty in every mode; an empty time field parses as neither "--" nor
            // a number, so GetValueSet yields NaN for it.
            TextBoxInput.Clear();
            TextBoxInput.CaretIndex = 0;
            TextBoxInput.Focus();
        }

        /// <summary>
        /// TextBoxからの設定値取得
        /// </summary>
        private void GetValueSet()
        {
            // Reads the mode's text properties, not TextBoxInput, so they must already hold the
            // latest text when this runs.
            if (TimeType)
            {
                // Both fields "--" give -1 and exactly one "--" gives NaN. Otherwise the result is
                // TimeValue1 × 60 + TimeValue2: "2" and "5" give 125. TimeValue2 is not
                // range-checked here, so "1" and "75" give 135.
                if (TimeValue1.Equals("--") && TimeValue2.Equals("--"))
                {
                    ValueSet = -1;
                }
                else if ((!TimeValue1.Equals("--") && TimeValue2.Equals("--")) || (TimeValue1.Equals("--") && !TimeValue2.Equals("--")))
                {
                    ValueSet = double.NaN;
                    Console.WriteLine("Error" + ":" + nameof(ValueSet));
                }
                else
                {
                    double value1 = double.NaN;
                    double value2 = double.NaN;

                    if (double.TryParse(TimeValue1, out value1))
                    {
                        if (double.TryParse(TimeValue2, out value2))
                        {
                            ValueSet = value1 * 60 + value2;
                        }
                        else
                        {
                            ValueSet = double.NaN;
                            Console.WriteLine("Error" + ":" + nameof(ValueSet));
                        }
                    }
                    else
                    {
                        ValueSet = double.NaN;
                        Console.WriteLine("Error" + ":" + nameof(ValueSet));
                    }
                }
            }
            else if (HexType)
            {
                // Hex text is converted by API.ConvHexToInt, and the result then goes through the
                // same DecimalPoint scaling as the other modes.
                ValueSet = API.ConvHexToInt(HexValue);
            }
            else if (NormalType)
            {
                double value = double.NaN;

                // Text that double.TryParse rejects, such as empty text or a lone "-", gives NaN.
                // Parsing uses the current culture, so the accepted decimal separator follows it.
                if (double.TryParse(NormalValue, out value))
                {
                    ValueSet = value;
                }
                else
                {
                    ValueSet = double.NaN;
                    Console.WriteLine("Error" + ":" + nameof(ValueSet));
                }
            }

            if (!double.IsNaN(ValueSet))
            {
                // Scales the typed value to the stored integer by 10^DecimalPoint. With
                // DecimalPoint 2, "12.34" becomes 1234, while "12.345" becomes 1234.5, which is
                // not whole and is turned into NaN below, so entries with too many decimal places
                // never yield a value. Rounding to 6 places drops the binary floating-point error
                // of the multiplication, so "1.15" gives 115, not 114.99999999999999.
                ValueSet = Math.Round(ValueSet * Math.Pow(10, Item.DecimalPoint), 6);

                // Comparing against the value rounded to zero places is how excess decimal places
                // are caught: any fractional remainder yields NaN.
                if (ValueSet != Math.Round(ValueSet, 0))
                {
                    ValueSet = double.NaN;
                }
            }

            // For bit items the toggles are rebuilt from the new value: ValueSet 6 sets bits 1 and
            // 2 and clears the rest, while NaN or a negative value clears all 16 toggles and the
            // all-bits flag.
            if (BitKey)
            {
                long allBitsMask = Item.MaxValue - Item.MinValue;

                for (int i = 0; i < 16; i++)
                {
                    if (double.IsNaN(ValueSet) || ValueSet < 0)
                    {
                        BitKeyValue[i] = false;
                    }
                    else
                    {
                        int bit = 1 << i;
                        BitKeyValue[i] = (bit & (int)ValueSet) == bit;
                    }
                }

                if (double.IsNaN(ValueSet) || ValueSet < 0)
                {
                    IsAllBitKey = false;
                }
                else
                {
                    IsAllBitKey = ((int)ValueSet & allBitsMask) == allBitsMask;
                }
            }
        }

        /// <summary>
        /// Turns a stored integer into display text by dividing by 10^pos and showing exactly pos
        /// decimals: pos 2 and 1234 give "12.34", and pos 0 rounds to a whole number. NaN,
        /// long.MinValue and any pos outside 0 to 5 give an empty string. Formatting follows the
        /// current culture.
        /// </summary>
        private static string CustomFormatter(int pos, double value)
        {
            if (double.IsNaN(value) || value == long.MinValue)
            {
                return string.Empty;
            }
            else
            {
                double formattedValue = value / Math.Pow(10, pos);
                if (pos == 0)
                {
                    return Math.Round(formattedValue, 0).ToString();
                }
                else if (pos == 1)
                {
                    return string.Format("{0:0.0}", formattedValue);
                }
                else if (pos == 2)
                {
                    return string.Format("{0:0.00}", formattedValue);
                }
                else if (pos == 3)
                {
                    return string.Format("{0:0.000}", formattedValue);
                }
                else if (pos == 4)
                {
                    return string.Format("{0:0.0000}", formattedValue);
                }
                else if (pos == 5)
                {
                    return string.Format("{0:0.00000}", formattedValue);
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        [RelayCommand]
        private void Loaded(RoutedEventArgs e)
        {
            // Of the TextBoxes that report Loaded, only the one whose Tag names the active mode's
            // field becomes TextBoxInput; in time mode that is TimeValue2. Its text is selected so
            // the first key replaces it.
            if (e.Source is TextBox textBox)
            {
                if (TimeType)
                {
                    if (textBox.Tag.Equals("TimeValue2"))
                    {
                        TextBoxInput = textBox;
                        TextBoxInput.SelectAll();
                        TextBoxInput.Focus();
                    }
                }
                else if (HexType)
                {
                    if (textBox.Tag.Equals("HexValue"))
                    {
                        TextBoxInput = textBox;
                        TextBoxInput.SelectAll();
                        TextBoxInput.Focus();
                    }
                }
                else if (NormalType)
                {
                    if (textBox.Tag.Equals("NormalValue"))
                    {
                        TextBoxInput = textBox;
                        TextBoxInput.SelectAll();
                        TextBoxInput.Focus();
                    }
                }
            }
        }

        [RelayCommand]
        private void MouseClick(MouseButtonEventArgs e)
        {
            // Clicking a TextBox makes it the target of keypad keys. The caret comes from the
            // click point: snapToText false gives -1 when the point is off any character, and true
            // gives the nearest one. Clicking right of "123" yields -1 and 2, and because 2 + 1
            // equals the length, the caret goes to 3, after the last character.
            if (e.Source is TextBox textBox)
            {
                TextBoxInput = textBox;
                var point = e.GetPosition(textBox);
                var selectStart = textBox.GetCharacterIndexFromPoint(point, false);
                var selectEnd = textBox.GetCharacterIndexFromPoint(point, true);

                if (selectStart == -1)
                {
                    if (selectEnd + 1 == textBox.Text.Length)
                    {
                        selectEnd++;
                    }
                }
                textBox.CaretIndex = selectEnd;
                Console.WriteLine(textBox.CaretIndex);
            }
        }

        [RelayCommand]
        private void TextInput(System.Windows.Input.TextCompositionEventArgs e)
        {
            if (e.OriginalSource is System.Windows.Controls.TextBox)
            {
                // The pattern is tested against each piece of typed text, so single characters
                // such as "5", "-" or "." pass, while letters are blocked by setting Handled.
                string pattern = @"^-?[0-9]*(?:\.[0-9]*)?$";

                if (Regex.IsMatch(e.Text, pattern))
                {
                    // The checks act on TextBoxInput, not the event's source, so TextBoxInput must
                    // be the box receiving the keystroke. With no selection, input is blocked once
                    // the text reaches MaxLength.
                    if (TextBoxInput.SelectionLength > 0)
                    {
                        TextBoxInput.SelectedText = e.Text;
                    }
                    else
                    {
                        if (TextBoxInput.Text.Length >= MaxLength)
                        {
                            e.Handled = true;
                        }
                    }
                }
                else
                {
                    e.Handled = true;
                }
            }
        }

        [RelayCommand]
        private void TextChange(System.Windows.Controls.TextChangedEventArgs e)
        {
            if (e.OriginalSource is System.Windows.Controls.TextBox)
            {
                // Each text change in a TextBox reruns GetValueSet, keeping ValueSet and the bit
                // toggles in step with the entry.
                GetValueSet();
            }
        }

        [RelayCommand]
        private void TextInputHex(System.Windows.Input.TextCompositionEventArgs e)
        {
            if (e.OriginalSource is System.Windows.Controls.TextBox)
            {
                // Allows hex digits in either case, while the keypad inserts upper-case letters.
                // With no selection, input stops once the text holds more than 3 characters,
                // matching the hex MaxLength of 4.
                string pattern = @"^[0-9a-fA-F]+$";
                string input = e.Text;
                if (Regex.IsMatch(input, pattern))
                {
                    if (TextBoxInput.SelectionLength > 0)
                    {
                        TextBoxInput.SelectedText = input;
                    }
                    else
                    {
                        if (TextBoxInput.Text.Length > 3)
                        {
                            e.Handled = true;
                        }
                    }
                }
                else
                {
                    e.Handled = true;
                }
            }
        }

        [RelayCommand]
        private void TextInputTime(System.Windows.Input.TextCompositionEventArgs e)
        {
            // The pattern has no anchors, so text passes when it contains any digit. With no
            // selection, input stops once the text holds more than 1 character, matching the time
            // MaxLength of 2. Unlike the other filters, this one does not check the event's
            // source.
            string pattern = @"\d+";
            string input = e.Text;
            if (Regex.IsMatch(input, pattern))
            {
                if (TextBoxInput.SelectionLength > 0)
                {
                    TextBoxInput.SelectedText = input;
                }
                else
                {
                    if (TextBoxInput.Text.Length > 1)
                    {
                        e.Handled = true;
                    }
                }
            }
            else
            {
                e.Handled = true;
            }
        }
    }

}
