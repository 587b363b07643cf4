/*
 * Shows a byte buffer as a hex dump: a column of row offsets, a column header, a pane of two-digit
 * hex values and a pane of printable characters. LoadData decodes the stream with ISO-8859-1,
 * ParseData fills four StringBuilder fields from those bytes, and Show copies the builders into
 * the text boxes. Selections in the hex or character pane arrive through the custom events wired
 * in the constructor. Their handlers convert between the two panes' character indexes and draw
 * polygons over both instead of using the TextBoxes' own selection. The offset and header boxes
 * highlight the clicked row or column with rectangles.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using IXVEVO.LoadRunner.WebTransport.WebSnapshotBrowserControl;

namespace IXVEVO.LoadRunner.WebTransport.ViewEditor
{
    [Export("ViewEditor", typeof(IViewEditor))]
    [EditorMetadata("HexEditor", new SnapshotManager.SectionDataType[] { SnapshotManager.SectionDataType.Binary, SnapshotManager.SectionDataType.Text })]
    public partial class HexEditor : ViewEditorBase
    {
        // Response body decoded as ISO-8859-1, one char per byte; ParseData re-encodes it with the
        // same encoding to get the exact bytes back for display.
        private string Data { get; set; }
        // Bytes per row, set to 16 in the constructor; the layout and the index arithmetic group
        // bytes in fours, so they need a multiple of 4.
        private byte NumOfColumns { get; set; }

        // One "0x" plus eight-digit hex offset per row, each followed by '\n'.
        private StringBuilder rowIndexData = new StringBuilder();
        // Three characters per byte (" XX"), an extra space after every fourth byte within a row,
        // and '\n' after each full row.
        private StringBuilder hexData = new StringBuilder();
        // Exactly one character per byte, plus '\n' after each full row; the pane-to-pane index
        // conversions rely on this one-to-one mapping.
        private StringBuilder rawData = new StringBuilder();
        private StringBuilder colIndexData = new StringBuilder();

        // The two handlers wired here keep the hex and character panes' highlights in step.
        public HexEditor()
        {
            InitializeComponent();
            this.htbHexData.HexSelectionChanged += this.TxtHexCustomSelection;
            this.rtbRawData.RawSelectionChanged += this.TxtRawCustomSelection;

            this.ViewPriority = ViewPriorityTypes.DefaultEditor;
            NumOfColumns = 16;

        }

        public override string EditorName { get { return "HexEditor"; } }

        /// <summary>
        /// Process and display new data
        /// </summary>
        /// <param name="data">Binary memory stream</param>
        /// <returns>successful loading</returns>
        public override bool LoadData(Object data)
        {
            // The argument must be a MemoryStream; ToArray copies its whole content regardless of
            // Position.
            System.IO.MemoryStream tempData = (System.IO.MemoryStream)data;
            // ISO-8859-1 maps each byte 0-255 to one char, so Data.Length equals the byte count
            // and ParseData can re-encode the exact bytes.
            Data = Encoding.GetEncoding("ISO-8859-1").GetString(tempData.ToArray());
            ParseData();
            return Show();

        }

        // Returns false only when no data has been loaded; empty data hides the grid but still
        // counts as success.
        public override bool Show()
        {
            base.Show();

            if (this.Data == null)
                return false;

            if (this.Data.Length == 0)
            {
                this.grdHexEditor.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                // Shows whatever ParseData has appended to the builders.
                this.txtRowIndex.Text = this.rowIndexData.ToString();
                this.txtColIndex.Text = this.colIndexData.ToString();
                this.htbHexData.Text = this.hexData.ToString();
                this.rtbRawData.Text = this.rawData.ToString();
                this.grdHexEditor.Visibility = System.Windows.Visibility.Visible;
            }

            return true;
        }

        public override IViewEditor NewInstance()
        {
            return new HexEditor();
        }

        // Convert.ToString gives lowercase digits with no padding, so 10 becomes "a", then "0A".
        // Uppercase matters because HexTextBox only treats 'A'-'F' as hex digits.
        public String convertByteToHexString(byte inByte)
        {
            StringBuilder sb = new StringBuilder();
            byte radix = 16;
            string s = Convert.ToString(inByte, radix);

            if (s.Length == 1)
            {
                sb.Append("0");  //pad zeros
                sb.Append(s);
            }
            else
            {
                sb.Append(s);
            }

            return sb.ToString().ToUpper();
        }

        // Left-pads to eight digits, e.g. 32 becomes "20", then "00000020".
        private string convertIntToHexString(int inInt)
        {
            StringBuilder sb = new StringBuilder();
            byte radix = 16;
            string s = Convert.ToString(inInt, radix);

            if (s.Length < 8)
            {
                int numZeros = 8 - s.Length;
                for (int i = 0; i < numZeros; i++)
                {
                    sb.Append("0");  //pad zeros
                }
            }
            sb.Append(s);
            return sb.ToString().ToUpper();
        }

        private void ParseData()
        {
            int indexCount = 0;
            // Starts one row below zero so the first increment yields offset 0.
            int rowIndex = NumOfColumns * -1;

            byte[] allData = Encoding.GetEncoding("ISO-8859-1").GetBytes(this.Data);

            // The header shows as many columns as there are bytes, up to NumOfColumns, with an
            // extra space before every fourth column to line up with the hex pane's groups.
            for (byte i = 0; i < NumOfColumns && i < this.Data.Length; i++)
            {
                if ((i % 4 == 0) && (i > 0))
                {
                    this.colIndexData.Append(" ");
                }
                this.colIndexData.Append(" " + convertByteToHexString(i));
            }

            for (int i = 0; i < allData.Length; i++)
            {
                byte data = allData[i];

                // Each new row adds its offset line, e.g. byte 16 starts "0x00000010".
                if (indexCount == 0)
                {
                    rowIndex += NumOfColumns;
                    this.rowIndexData.Append("0x" + this.convertIntToHexString(rowIndex) + "\n");
                }

                this.hexData.Append(" " + this.convertByteToHexString(data));

                // Bytes above 27 are decoded with Encoding.ASCII, which turns bytes above 127 into
                // '?'; the rest show as '.'. Either way the byte adds exactly one character.
                if (data > 27)
                {
                    byte[] dataAsByte = { data };
                    this.rawData.Append(System.Text.Encoding.ASCII.
                        GetString(dataAsByte));
                }
                else
                {
                    this.rawData.Append('.');
                }

                indexCount++;

                // A full hex row is 16 × 3 digits-and-spaces plus 3 group spaces, i.e. 51
                // characters, then '\n'.
                if ((indexCount % NumOfColumns) == 0)
                {
                    this.rawData.Append("\n");
                    this.hexData.Append("\n");
                    indexCount = 0;
                }
                else if ((indexCount % 4) == 0)
                {
                    //add extra spaces
                    this.hexData.Append(" ");
                }
            }
        }

        // Set while a handler's own Select runs, so the SelectionChanged it raises is skipped.
        private bool txtRowForceSelect = false;
        // Column-box counterpart of txtRowForceSelect.
        private bool txtColForceSelect = false;


        // Highlights the whole offset line under the caret.
        private void txtRowIndex_SelectionChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            if (txtRowForceSelect)
            {
                txtRowForceSelect = false;
                return;
            }

            int caretIndex = this.txtRowIndex.SelectionStart;
            int lineNumber = this.txtRowIndex.GetLineIndexFromCharacterIndex(
                caretIndex);
            // All offset lines have the same form, so lineNumber * length is where the caret's
            // line starts.
            int length = this.txtRowIndex.GetLineLength(lineNumber);

            // Select below raises SelectionChanged again if the caret moves; the flag makes that
            // re-entrant call return immediately, and is cleared after in case the caret stays.
            txtRowForceSelect = true;
            this.txtRowIndex.Select(lineNumber * length, 0);
            txtRowForceSelect = false;
            // length - 1 leaves the line break out of the highlight.
            this.TxtRowCustomSelection(lineNumber * length, length - 1);
        }

        private void txtColIndex_SelectionChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            if (txtColForceSelect)
            {
                txtColForceSelect = false;
                return;
            }

            // Set before any Select below, so the SelectionChanged it triggers returns at once.
            txtColForceSelect = true;
            int caretIndex = this.txtColIndex.SelectionStart;

            // When the selection cannot be extended more to the right. 
            // Hence, set to the first char
            if (caretIndex >= this.txtColIndex.Text.Length || caretIndex <= 0)
            {
                txtColForceSelect = true;
                this.txtColIndex.Select(0, 0);
                txtColForceSelect = false;
                return;
            }

            char currentChar = this.txtColIndex.Text[caretIndex];
            char prevChar = ' ';
            if (caretIndex > 0)
                prevChar = this.txtColIndex.Text[caretIndex - 1];

            if (currentChar == ' ')
            {
                txtColForceSelect = true;
                // No point in selecting a single space
                this.txtColIndex.Select(caretIndex, 0);
                txtColForceSelect = false;
                return;
            }
            else if (prevChar != ' ')
            {
                // A non-space before the caret means it is on a label's second digit, so the start
                // moves back to the first.
                caretIndex--;
            }

            // Both branches move the caret the same way; the header highlight is skipped only
            // while the row handler's flag is set.
            if (txtRowForceSelect)
            {
                this.txtColIndex.Select(caretIndex, 0);
            }
            else
            {
                this.txtColIndex.Select(caretIndex, 0);
                this.TxtColCustomSelection(caretIndex, 2);
            }

            txtColForceSelect = false;
        }

        // Draws a rectangle over the offset box via its Margin instead of selecting text; a
        // negative length draws nothing.
        private void TxtRowCustomSelection(int start, int length)
        {
            if (length < 0)
                return;

            Rect startRect = this.txtRowIndex.GetRectFromCharacterIndex(start);
            // The width per character is taken from the first two characters, and the rectangle
            // spans length times that width.
            double charWidth = this.txtRowIndex.GetRectFromCharacterIndex(1).Left
                - this.txtRowIndex.GetRectFromCharacterIndex(0).Left;

            this.txtRowSelectionRectangle.Width = charWidth * length;
            this.txtRowSelectionRectangle.Height = startRect.Size.Height;
            this.txtRowSelectionRectangle.Margin = new System.Windows.Thickness(
                startRect.Left, startRect.Top, 0, 0);
            this.txtRowSelectionRectangle.Visibility =
                System.Windows.Visibility.Visible;
        }

        private void TxtColCustomSelection(int start, int length)
        {
            if (length < 0)
                return;

            Rect startRect = this.txtColIndex.GetRectFromCharacterIndex(start);
            // The character width is measured between start+1 and start+2, i.e. inside the
            // two-digit label.
            double charWidth = this.txtColIndex.GetRectFromCharacterIndex(start + 2).Left
                - this.txtColIndex.GetRectFromCharacterIndex(start + 1).Left;

            this.txtColSelectionRectangle.Width = charWidth * length;
            this.txtColSelectionRectangle.Height = startRect.Size.Height;
            this.txtColSelectionRectangle.Margin = new System.Windows.Thickness(
                startRect.Left, startRect.Top, 0, 0);
            this.txtColSelectionRectangle.Visibility =
                System.Windows.Visibility.Visible;
        }

        // Maps a hex-pane range to the character pane and outlines both; a zero length leaves the
        // highlights unchanged.
        private void TxtHexCustomSelection(int start, int length)
        {
            if (length == 0)
                return;

            this.DrawPolygon(htbHexData,
                this.txtHexSelectionPolygon, start, length);

            int startLineNo = this.htbHexData.GetLineIndexFromCharacterIndex(start);
            int endLineNo = this.htbHexData.GetLineIndexFromCharacterIndex(
                start + length - 1);

            int rawStart = start;
            // For 16 columns the divisor is 13: twelve characters for four " XX" cells plus the
            // one separator after them (the extra space, or '\n' at row end). Subtracting the
            // separators and dividing by 3 gives the byte index, e.g. start 14 becomes 13, then
            // byte 4.
            rawStart -= (rawStart) / (3 * (NumOfColumns / 4) + 1);
            rawStart = rawStart / 3;
            rawStart += startLineNo;        // Adjust for the '\n'

            // The +1 counts the space before the first selected digit, so each pair weighs 3. E.g.
            // start 14 and length 5 (bytes 4-5) become 6, then 2.
            int rawLength = length + 1;
            rawLength -= rawLength / (3 * (NumOfColumns / 4) + 1);
            rawLength = rawLength / 3;
            rawLength += (endLineNo - startLineNo);     // Adjust for the '\n'

            if(rawLength > 0)
                this.DrawPolygon(this.rtbRawData, this.txtRawSelectionPolygon,
                    rawStart, rawLength);
        }

        // Maps a character-pane range back to hex-pane indexes and outlines both panes.
        private void TxtRawCustomSelection(int start, int length)
        {
            /* Custom selection without selecting the text, thereby removing
             * the caret */
            // Start index
            this.DrawPolygon(this.rtbRawData, this.txtRawSelectionPolygon,
                start, length);

            int startLineNo = this.rtbRawData.GetLineIndexFromCharacterIndex(start);
            int endLineNo = this.rtbRawData.GetLineIndexFromCharacterIndex(
                start + length - 1);
            int hexStart = start - startLineNo; // Because actual text in each line
            // The seperate because the length of the box might not be 3 * NumOfColumns
            hexStart = hexStart * 3 + 3;
            // Removing newlines gives the byte index b; 3b+1 is its first digit plus one space per
            // earlier group of four. E.g. raw 4 gives 15, then 16, then 14; raw 17 (byte 16) gives
            // 51, then 55, then 53.
            hexStart += (hexStart - 1) / ((NumOfColumns / 4) * 3);
            hexStart -= 2;

            int startSpacers = 0;
            int endSpacers = 0;
            // Each selected byte takes 3 hex characters; the spacer counts below add the group
            // spaces crossed.
            int hexLength = length - (endLineNo - startLineNo);
            hexLength *= 3; // For the space in-between

            // start % charsInLine is used as the column of start within its row.
            int charsInLine = this.rtbRawData.GetLineLength(0);
            if (startLineNo == endLineNo)
            {
                startSpacers += (start % charsInLine + 1) / 4;
                if ((start % charsInLine + 1) % 4 == 0)
                {
                    startSpacers--;
                }
                // Group spaces crossed between the first and last column, e.g. start 2 with length
                // 4 gives 0 and 1, adding one space.
                endSpacers += (start % charsInLine + length) / 4;
                if ((start % charsInLine + length) % 4 == 0)
                {
                    endSpacers--;
                }
                hexLength += (endSpacers - startSpacers);
            }
            else
            {
                // Partial first line
                startSpacers += (start % charsInLine + 1) / 4;
                if ((start % charsInLine + 1) % 4 == 0)
                {
                    startSpacers--;
                }
                // On the first line, counts the group spaces from the start column to the row's
                // end.
                startSpacers = (NumOfColumns / 4) - startSpacers;
                hexLength += startSpacers;

                // Partial last line
                endSpacers += (start + length) % charsInLine / 4;
                if (((start + length) % charsInLine) % 4 == 0)
                {
                    endSpacers--;
                }
                hexLength += endSpacers;

                // Full lines
                hexLength += ((endLineNo - startLineNo - 1) * (NumOfColumns / 4));
            }

            // The byte span counted each pair's leading space, but the range starts on the first
            // digit, so one character is dropped: start 4 with length 2 gives 14 and 5.
            hexLength --;
            this.DrawPolygon(this.htbHexData, this.txtHexSelectionPolygon,
                hexStart, hexLength);
        }

        private void txt_MouseDoubleClick(object sender,
            System.Windows.Input.MouseButtonEventArgs e)
        {
            /* Override double click because it does not seem to select
             * properly. Instead of single character, it selects the words
             * when a separator like space separates the different words
             * */
            e.Handled = true;
        }

        // Outlines a character range: one rectangle when it fits on one line, otherwise an
        // eight-point step shape from start to the end of its line, down to the last line, and
        // back. A length of zero or less returns without drawing.
        private void DrawPolygon(System.Windows.Controls.TextBox txtBox,
            System.Windows.Shapes.Polygon poly, int start, int length)
        {
            if (length <= 0)
            {
                this.txtHexSelectionLine.Visibility = 
                    System.Windows.Visibility.Collapsed;
                return;
            }

            int lineStart = txtBox.GetLineIndexFromCharacterIndex(start);
            int lineEnd = txtBox.GetLineIndexFromCharacterIndex(
                start + length - 1);
            Rect startRect = txtBox.GetRectFromCharacterIndex(start);
            // The edge at start + length is where the last selected character ends.
            Rect endRect = txtBox.GetRectFromCharacterIndex(start + length);

            if (lineStart > lineEnd)
            {
                // Swap
                int temp = lineEnd;
                lineEnd = lineStart;
                lineStart = temp;
            }

            System.Windows.Media.PointCollection pointCollection = null;
            if (lineStart == lineEnd)
            {
                System.Windows.Point topLeftPoint = 
                    new System.Windows.Point(startRect.Left, startRect.Top);
                System.Windows.Point topRightPoint =
                    new System.Windows.Point(endRect.Right, endRect.Top);
                System.Windows.Point bottomRightPoint =
                    new System.Windows.Point(endRect.Right, endRect.Bottom);
                System.Windows.Point bottomLeftPoint = 
                    new System.Windows.Point(startRect.Left, startRect.Bottom);

                pointCollection = new PointCollection();
                pointCollection.Add(topLeftPoint);
                pointCollection.Add(topRightPoint);
                pointCollection.Add(bottomRightPoint);
                pointCollection.Add(bottomLeftPoint);
            }
            else if(lineStart < lineEnd)
            {
                // Number of line breaks the range crosses.
                int delta = lineEnd - lineStart;
                int temp = start;
                // Finds the '\n' ending the first line; its position marks that line's right edge.
                while (temp < txtBox.Text.Length && txtBox.Text[temp] != '\n')
                    temp++;
                Rect lastRect = txtBox.GetRectFromCharacterIndex(temp);
                // Searches back from the last selected character to the '\n' before it.
                temp = start + length - 1;
                while (temp > 0 && txtBox.Text[temp] != '\n')
                    temp--;

                // The skip lands on the first character of the last line: past '\n' and the
                // leading space in the hex pane, past '\n' alone in the character pane.
                if (txtBox is HexadecimalEditor.HexTextBox)
                    temp = temp + 2; // Skips the '\n' and the line's leading space
                else
                    temp++;

                Rect firstRect = txtBox.GetRectFromCharacterIndex(temp);

                System.Windows.Point p1 = new System.Windows.Point(
                    startRect.Left, startRect.Top);
                System.Windows.Point p2 = new System.Windows.Point(
                    lastRect.Right, startRect.Top);
                // The first line's bottom plus delta-1 line heights reaches the top of the last
                // line.
                System.Windows.Point p3 = new System.Windows.Point(
                    lastRect.Right, lastRect.Bottom + (delta - 1) * (lastRect.Bottom - lastRect.Top));
                System.Windows.Point p4 = new System.Windows.Point(
                    endRect.Right, endRect.Top);
                System.Windows.Point p5 = new System.Windows.Point(
                    endRect.Right, endRect.Bottom);
                System.Windows.Point p6 = new System.Windows.Point(
                    firstRect.Left, firstRect.Bottom);
                // Goes back up from the last line's left edge to the first line's bottom before
                // closing at the start.
                System.Windows.Point p7 = new System.Windows.Point(
                    firstRect.Left, startRect.Bottom);
                System.Windows.Point p8 = new System.Windows.Point(
                    startRect.Left, startRect.Bottom);

                pointCollection = new PointCollection();
                pointCollection.Add(p1);
                pointCollection.Add(p2);
                pointCollection.Add(p3);
                pointCollection.Add(p4);
                pointCollection.Add(p5);
                pointCollection.Add(p6);
                pointCollection.Add(p7);
                pointCollection.Add(p8);
            }

            poly.Points = pointCollection;
            poly.Visibility = System.Windows.Visibility.Visible;
        }
    }
}
