/*
 * Replaces the TextBox's own mouse selection with one that snaps to two-digit hex pairs and
 * reports each change through HexSelectionChanged instead of selecting any text. OnMouseDown
 * clears the state. OnMouseMove grows, shrinks or reverses the range while the left button is
 * held. OnMouseUp freezes the range once something is selected. The anchor (sFirst), the moving
 * end (sLast) and the direction are static fields, so every HexTextBox instance shares them.
 * Before storing the pointer index in sLast, the branches in OnMouseMove step it onto a digit at
 * the outer edge of a pair.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace HexadecimalEditor
{
    public partial class HexTextBox : TextBox
    {
        /// <summary>
        /// 0 while the range is a single pair or empty, +1 while the moving end lies right of the
        /// anchor, -1 while it lies left.
        /// </summary>
        private static int direction;
        /// <summary>
        /// Index of the anchor end; -1 together with sLast means nothing is selected.
        /// </summary>
        private static int sFirst;
        /// <summary>
        /// Index of the end that follows the pointer; it can be smaller than sFirst.
        /// </summary>
        private static int sLast;

        /// <summary>
        /// Represents the method that will handle the 
        /// <see cref="HexSelectionChanged"/> event that is 
        /// raised when the user changes the selection in HexTextBox.
        /// </summary>
        /// <param name="selectionStart">The zero-based character index of the first selected character</param>
        /// <param name="selectionLength">The number of characters selected</param>
        public delegate void HexSelectionChangedEvent(int selectionStart, int selectionLength);

        /// <summary>
        /// Returns the number of characters selected in HexTextBox.
        /// </summary>
        public int HexSelectionLength
        {
            get
            {
                // Counts every character between the two ends, spaces and newlines included, so it
                // is 0 only when nothing is selected.
                return HexSelectionText.Length;
            }
        }
        /// <summary>
        /// Returns the string that contains the selected characters.
        /// </summary>
        public string HexSelectionText 
        {
            get
            {
                StringBuilder selection = new StringBuilder();
                // The i >= 0 test makes the loop run zero times when both ends are -1; otherwise
                // it copies the inclusive range, e.g. sFirst 4 and sLast 1 give Text[1..4].
                for (int i = Math.Min(sFirst, sLast); i >= 0 && i <= Math.Max(sFirst, sLast); i++)
                {
                    selection.Append(this.Text[i]);
                }

                return selection.ToString();
            }
        }

        /// <summary>
        /// While true, OnMouseMove ignores the pointer; only a mouse-down clears it.
        /// </summary>
        private bool IsSelectionFinished { get; set; }

        /// <summary>
        /// Occurs when the selected text is changed
        /// </summary>
        public event HexSelectionChangedEvent HexSelectionChanged;

        public HexTextBox()
        {
            InitializeComponent();

            this.IsSelectionFinished = true;
        }

        /// <summary>
        /// base.OnMouseDown is not called, and the stored range is reset so the next drag starts a
        /// fresh selection.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            this.IsSelectionFinished = false;
            sFirst = -1;
            sLast = -1;
            direction = 0;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // Dragging only counts while a selection is in progress and the left button is down.
            if (this.IsSelectionFinished || e.MouseDevice.LeftButton == MouseButtonState.Released)
                    return;

            int charPosition = GetCharacterIndexFromPoint(
                e.GetPosition(this), true);


            // Skips moves that stay inside the pair already at the moving end: with direction >= 0
            // that pair is sLast-1..sLast, with direction < 0 it is sLast..sLast+1.
            if ((direction >= 0 && (sLast == charPosition || sLast - 1 == charPosition))
                || (direction < 0 && (sLast == charPosition || (sLast + 1) == charPosition)))
                return;

            /* If nothing is selected, we will select only a character */
            if (sFirst == -1 && sLast == -1 && IsHexChar(charPosition))
            {
                // A hex digit before the pointer means the pointer sits on a pair's second digit.
                // In " 4F 00", pointing at 'F' (index 2) or at '4' (index 1) both select 1..2.
                if (IsHexChar(charPosition - 1))
                {
                    sFirst = charPosition - 1;
                    sLast = charPosition;
                }
                else
                {
                    sFirst = charPosition;
                    sLast = charPosition + 1;
                }

                direction = 0;
                if (this.HexSelectionChanged != null)
                {
                    // The first selection is always one pair, so the length is fixed at 2.
                    this.HexSelectionChanged(Math.Min(sFirst, sLast), 2);
                }

                return;
            }

            // With only one pair selected, the first move away picks the direction and reorders
            // the ends so that sLast is the end nearest the pointer.
            if (direction == 0)
            {
                if (sFirst == -1 && sLast == -1)
                    return;

                int i = Math.Max(sFirst, sLast);
                int j = Math.Min(sFirst, sLast);

                if (charPosition > sLast)
                {
                    sFirst = j;
                    sLast = i;
                    direction = +1;
                }
                else if (charPosition < sLast)
                {
                    sFirst = i;
                    sLast = j;
                    direction = -1;
                }
            }

            // Moving right of the anchor: the pointer is past sLast (grow), between the ends
            // (shrink), or at or before sFirst (cross over to the left).
            if (direction > 0)
            {
                if (charPosition > sLast)
                {
                    /* Extend on right */
                    while (charPosition > sLast && !IsHexChar(charPosition))
                        charPosition--;

                    // After backing off spaces onto a digit, a digit after it means the pointer is
                    // on a pair's first digit, so it moves to the second one. In " 4F 00 1A", with
                    // sLast 2 and the pointer at 4, sLast becomes 5.
                    if (IsHexChar(charPosition + 1))
                        ++charPosition;
                }
                else if (sFirst < charPosition)
                {
                    /* Shrink */
                    while (sFirst < charPosition && !IsHexChar(charPosition))
                        charPosition--;

                    // A non-digit before the pointer means it is on a first digit, so it moves to
                    // the second digit to keep the shrunk end on a pair's outer edge.
                    if (!IsHexChar(charPosition - 1))
                        ++charPosition;
                }
                else
                {
                    /* Extend on left */
                    while (charPosition < sFirst && !IsHexChar(charPosition))
                        ++charPosition;

                    // Walk forward to a digit, then step back to the first digit of that pair.
                    if (IsHexChar(charPosition - 1))
                        --charPosition;

                    // Landing on sFirst keeps just the anchor pair. Otherwise the range flips:
                    // sFirst moves to the anchor's second digit, e.g. sFirst 4, pointer 1 gives
                    // the range 1..5.
                    if (sFirst == charPosition)
                    {
                        if (IsHexChar(charPosition + 1))
                            ++charPosition;
                    }
                    else
                    {
                        sFirst += 1;
                        sLast = charPosition;
                        direction = -1;
                    }
                }


                // sLast is stored after every branch; a distance of 1 means only the anchor pair
                // remains.
                sLast = charPosition;

                /* Set the direction back to zero selection of one character */
                if (Math.Abs(sFirst - sLast) == 1)
                    direction = 0;
            }
            else
            {
                // Here sLast is the left end and sFirst is the anchor pair's second digit; this
                // case mirrors the grow, shrink and cross-over cases above.
                if (charPosition > 0 && charPosition < sLast)
                {
                    /* Extend on left */
                    while (charPosition > 0 && !IsHexChar(charPosition))
                        ++charPosition;

                    // Steps back from a second digit so the left end rests on a pair's first
                    // digit.
                    if (IsHexChar(charPosition - 1))
                        --charPosition;
                }
                else if (!(charPosition >= sFirst)) /* Shrink */
                {
                    while (charPosition < sFirst && !IsHexChar(charPosition))
                        charPosition++;

                    // Same snapping as the grow case: the shrunk left end rests on a pair's first
                    // digit.
                    if (IsHexChar(charPosition - 1))
                        --charPosition;
                }
                else /* extend on right */
                {
                    while (charPosition > sFirst && !IsHexChar(charPosition))
                        charPosition--;

                    // Moves to the second digit of the reached pair; landing on sFirst keeps the
                    // anchor pair, otherwise sFirst moves to the anchor's first digit and the
                    // direction turns to +1.
                    if (IsHexChar(charPosition + 1))
                        ++charPosition;

                    if (sFirst == charPosition)
                    {
                        if (IsHexChar(charPosition - 1))
                            --charPosition;
                    }
                    else
                    {
                        sFirst -= 1;
                        sLast = charPosition;
                        direction = 1;
                    }
                }

                sLast = charPosition;

                /* Set the direction back to zero selection of one character */
                if (Math.Abs(sFirst - sLast) == 1)
                    direction = 0;
            }

            // Reports an inclusive range, e.g. sFirst 5 and sLast 1 give start 1 and length 5; (0,
            // 0) means nothing is selected.
            if (this.HexSelectionChanged != null)
            {
                int length = Math.Abs(sFirst - sLast) + 1;
                int start = Math.Min(sFirst, sLast);
                if (sFirst == -1)
                {
                    this.HexSelectionChanged(0, 0);
                }
                else
                {
                    this.HexSelectionChanged(start, length);
                }
            }

            return;
        }

        /// <summary>
        /// A press that selected nothing leaves IsSelectionFinished false; base.OnMouseUp is not
        /// called.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (this.HexSelectionLength > 0)
            {
                this.IsSelectionFinished = true; 
            }
        }

        /// <summary>
        /// An empty override: base.OnMouseDoubleClick is not called.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Out-of-range indexes return false, so callers can probe index -1 or past the end. Only
        /// '0'-'9' and uppercase 'A'-'F' count as digits.
        /// </summary>
        private bool IsHexChar(int index)
        {
            if (index < 0 || index >= this.Text.Length)
                return false;

            char currentChar = this.Text[index];
            if ((currentChar >= '0' && currentChar <= '9')
                || (currentChar >= 'A' && currentChar <= 'F'))
            {
                return true;
            }

            return false;
        }
    }
}
