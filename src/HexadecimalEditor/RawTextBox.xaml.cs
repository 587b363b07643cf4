using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace HexadecimalEditor
{
    public partial class RawTextBox : TextBox
    {
        /// <summary>
        /// Static, so the drag state is shared by all RawTextBox instances.
        /// </summary>
        private static int sFirst;
        private static int sLast;

        /// <summary>
        /// Represents the method that will handle the 
        /// <see cref="RawSelectionChanged"/> event that is 
        /// raised when the user changes the selection in RawTextBox.
        /// </summary>
        /// <param name="selectionStart">The zero-based character index of the first selected character</param>
        /// <param name="selectionLength">The number of characters selected</param>
        public delegate void RawSelectionChangedEvent(int selectionStart, 
            int selectionLength);

        /// <summary>
        /// Returns the number of characters selected in RawTextBox.
        /// </summary>
        public int RawSelectionLength
        {
            get
            {
                return RawSelectionText.Length;
            }
        }
        /// <summary>
        /// Returns the string that contains the selected characters.
        /// </summary>
        public string RawSelectionText
        {
            get
            {
                StringBuilder selection = new StringBuilder();
                for (int i = Math.Min(sFirst, sLast); i >= 0 && i <= Math.Max(sFirst, sLast); i++)
                {
                    selection.Append(this.Text[i]);
                }

                return selection.ToString();
            }
        }

        private bool IsSelectionFinished { get; set; }

        /// <summary>
        /// Occurs when the selected text is changed
        /// </summary>
        public event RawSelectionChangedEvent RawSelectionChanged;

        public RawTextBox()
        {
            InitializeComponent();

            this.IsSelectionFinished = true;
        }

        /// <summary>
        /// The base is not called, so no native caret or selection is shown; the range lives in
        /// sFirst/sLast.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            this.IsSelectionFinished = false;
            sFirst = -1;
            sLast = -1;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (this.IsSelectionFinished)
                return;

            if (e.MouseDevice.LeftButton == MouseButtonState.Released)
            {
                base.OnMouseMove(e);
                return;
            }

            int charPosition = GetCharacterIndexFromPoint(
                e.GetPosition(this), true);

            // Ignore duplicate calls
            if (sLast == charPosition)
                return;

            if (sFirst == -1 && sLast == -1) // Nothing selected
            {
                // The first hit anchors both ends on one character, giving a selection of length
                // 1.
                sFirst = sLast = charPosition;
            }
            else
            {
                sLast = charPosition;
            }

            if (this.RawSelectionChanged != null)
            {
                // Ends are inclusive and may be in either order; e.g. anchor 5 dragged back to 2
                // reports start 2, length 4.
                int length = Math.Abs(sFirst - sLast) + 1;
                int start = Math.Min(sFirst, sLast);
                if (sFirst == -1)
                {
                    this.RawSelectionChanged(0, 0);
                }
                else
                {
                    this.RawSelectionChanged(start, length);
                }
            }

            return;
        }

        /// <summary>
        /// The drag stays active until a release with a non-empty selection; a plain click leaves
        /// it open.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (this.RawSelectionLength > 0)
            {
                this.IsSelectionFinished = true;
            }
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
        }
    }
}
