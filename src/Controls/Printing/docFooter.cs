using iTextSharp.text;
using iTextSharp.text.pdf;
using System;

namespace peldeTec.Controls.Printing
{
    /// <summary>
    /// Page event hook that draws the same two-line block above and below every page; both lines
    /// use the fixed Courier 8pt font.
    /// </summary>
    public class docFooter : PdfPageEventHelper
    {
        readonly Font _pageNumberFont = new(Font.COURIER, 8, Font.NORMAL);

        public override void OnStartPage(PdfWriter writer, Document document)
        {
            AddPageHeader(writer, document);
        }

        /// <summary>
        /// Runs after the page content is laid out; the block sits in the bottom margin, below the
        /// body.
        /// </summary>
        public override void OnEndPage(PdfWriter writer, Document doc)
        {
            AddPageFooter(writer, doc);
        }

        //Page footer
        public void AddPageFooter(PdfWriter writer, Document doc)
        {
            // One column, so the page number and the date stack as two rows instead of sitting
            // side by side.
            var tbl = new PdfPTable(1);

            var txtPageNo = new Phrase(@"Page no : " + writer.PageNumber, _pageNumberFont);
            // Read at draw time, so a long document can show different minutes on different pages.
            var txtGenDate = new Phrase("Generate : " + DateTime.Now.ToString("dd-MMM-yyyy HH:mm"), _pageNumberFont);

            var cell = new PdfPCell(txtPageNo)
            {
                HorizontalAlignment = Element.ALIGN_RIGHT,
                Border = 0,
                BackgroundColor = BaseColor.White
            };
            tbl.AddCell(cell);

            cell = new PdfPCell(txtGenDate)
            {
                HorizontalAlignment = Element.ALIGN_CENTER,
                Border = 0,
                BackgroundColor = BaseColor.White
            };

            tbl.AddCell(cell);

            // WriteSelectedRows needs an absolute TotalWidth; 450pt starting at doc.Left + 80 ends
            // at Left + 530, which fits inside A4 width 595 with small margins.
            tbl.TotalWidth = 450;
            // Rows 0 to -1 means all rows; y is the top edge of the table, so the block hangs down
            // from the bottom margin's edge into the margin. It is drawn under the page's content, so
            // its white background leaves the table's bottom border on that edge whole.
            tbl.WriteSelectedRows(0, -1, doc.Left + 80, doc.Bottom, writer.DirectContentUnder);

        }
        public void AddPageHeader(PdfWriter writer, Document doc)
        {
            var tbl = new PdfPTable(1);

            var txtPageNo = new Phrase(@"Page no : " + writer.PageNumber, _pageNumberFont);
            var txtGenDate = new Phrase("Generate : " + DateTime.Now.ToString("dd-MMM-yyyy HH:mm"), _pageNumberFont);

            var cell = new PdfPCell(txtPageNo)
            {
                HorizontalAlignment = Element.ALIGN_RIGHT,
                Border = 0,
                BackgroundColor = BaseColor.White
            };
            tbl.AddCell(cell);

            cell = new PdfPCell(txtGenDate)
            {
                HorizontalAlignment = Element.ALIGN_CENTER,
                Border = 0,
                BackgroundColor = BaseColor.White
            };

            tbl.AddCell(cell);
                      
            tbl.TotalWidth = 450;

            // The block's bottom edge sits on the top margin's edge, so it stays in the margin.
            tbl.WriteSelectedRows(0, -1, doc.Left + 80, doc.Top + tbl.TotalHeight, writer.DirectContent);

        }

    }
}
