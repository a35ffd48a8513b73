using System;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;


namespace WebUtils
{
    /// <summary>
    /// Class CustomRichTextBox allows us to see the first visible line.
    /// It also allows to disable the back color of RichTextBox
    /// This class is part of WebLanguageUtils assembly which is to be installed natively
    /// </summary>
    public class CustomRichTextBox : RichTextBox
    {
        /// <summary>
        /// Edit-control message ids sent through SendMessage. The values must match the Win32
        /// message numbers.
        /// </summary>
        public enum EditMessages
        {
            EM_LINEINDEX = 187,
            EM_LINEFROMCHAR = 201,
            EM_FIRSTVISIBLELINE = 206,
            EM_CharFromPos = 215,
            EM_LINESCROLL = 182,
            EM_GETLINECOUNT = 186,
            EM_PosFromChar = 1062
        }

        private SolidBrush sb; //brush used for drawing overlayed text
        private Font f;  //font  used for drawing overlayed text
        private StringFormat sf; //string format (center aligned)
        private HandleRef hRefThis;
        private string _OverlayedText;

        [DllImport("user32", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32", CallingConvention = CallingConvention.StdCall)]
        private static extern int ReleaseDC(IntPtr hWnd,
         IntPtr hDc);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(HandleRef hWnd,
         EditMessages Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool LockWindowUpdate(IntPtr Handle);

        private int lCnt = -1;
        /// <summary>
        /// The basic constructor enables the desirable styles for the control and disables background repainting
        /// </summary>
        public CustomRichTextBox()
            : base()
        {
            // With Opaque set, the background is not erased before painting, and
            // AllPaintingInWmPaint keeps all drawing inside WM_PAINT.
            SetStyle(ControlStyles.Opaque | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

            // Alpha 128 makes the overlay text half transparent over the content.
            sb = new SolidBrush(Color.FromArgb(128, 128, 0, 0)); //Brush used for drawing text
            // The overlay font is twice the size of the font the control has at construction.
            // Later font changes do not affect it.
            f = new Font(Font.FontFamily, 2 * Font.Size); //Font used for drawing the text
            sf = new StringFormat(StringFormatFlags.NoClip); //string format
            sf.Alignment = StringAlignment.Center; // center aligned
        }

        private IUIMisc GetParent()
        {
            return FindForm() as IUIMisc;
        }

        private void DisposeBrush()
        {
            sb.Dispose();
        }

        /// <summary>
        /// Dispose brush on finalization
        /// </summary>
        ~CustomRichTextBox()
        {
            sb.Dispose();
        }

        protected override void OnSelectionChanged(EventArgs e)
        {
            base.OnSelectionChanged(e);
            // The parent is notified only for a caret with no selection, and only once the form
            // reports it is ready.
            if (GetParent() != null && SelectionLength == 0 && GetParent().IsReady)
            {
                DoSelChange();
            }
            Invalidate();
        }

        /// <summary>
        /// The HandleRef is created lazily because the window handle does not exist until the
        /// control is shown.
        /// </summary>
        internal int FirstVisibleLineI()
        {
            if (hRefThis.Handle == IntPtr.Zero)
            {
                hRefThis = new HandleRef(this, this.Handle);
            }
            return (int)SendMessage(hRefThis, EditMessages.EM_FIRSTVISIBLELINE,
                IntPtr.Zero, IntPtr.Zero);
        }

        internal int LastVisibleLineI()
        {
            int f_vis = FirstVisibleLineI();
            // Estimates the visible line count as control height divided by font height, for
            // example 200 / 16 = 12 lines.
            int e = f_vis + this.Height / Font.Height;
            // The estimate is clamped to the number of lines, and a result of zero also becomes
            // the line count.
            if (e > Lines.Length||e==0) 
                e = Lines.Length;
            return e;
        }
       

        internal void DoSelChange()
        {
            try
            {
                int ss = SelectionStart; // char selection start
                int et = GetLineFromCharIndex(ss); // line within wich current char resides
                if (hRefThis.Handle == IntPtr.Zero)
                {
                    hRefThis = new HandleRef(this, this.Handle);
                }
                // A wParam of -1 asks for the start of the line holding the caret. The difference
                // is the zero-based column, for example 57 - 50 = 7.
                int lstart = ss - (int)SendMessage(hRefThis, EditMessages.EM_LINEINDEX, (IntPtr)(-1), IntPtr.Zero); //char index of current char within current line
                int fvl = (int)SendMessage(hRefThis, EditMessages.EM_FIRSTVISIBLELINE, IntPtr.Zero, IntPtr.Zero);//first visible line
                GetParent().SynchronizeText(et, lstart, fvl);
            }
            catch
            {
                // Any failure, including a missing parent form, produces a beep instead of an
                // exception.
                Console.Beep();
            }
        }

        public string OverlayedText
        {
            set
            {
                _OverlayedText = value;
            }
        }

        /// <summary>
        /// Draws the overlay text directly on the window DC, in the lower half of the client area
        /// and centred horizontally.
        /// </summary>
        private void PrintText()
        {
            if (DesignMode || GetParent() == null)
                return;
            //get the DC of the control//
            IntPtr dcThis = IntPtr.Zero;
            for (; ; )
            {
                // If no DC can be obtained, the overlay is skipped for this paint.
                dcThis = GetDC(Handle);
                if (dcThis == IntPtr.Zero) return;
                Graphics gThis = null;
                try //make the call guarded to be able to dispose properly if something goes wrong
                {
                    gThis = Graphics.FromHdc(dcThis);
                    if (gThis != null)
                    {
                        // The centred, unclipped format made in the constructor serves every paint.
                        gThis.DrawString(_OverlayedText, f, sb, new RectangleF(new Point(ClientRectangle.X, ClientRectangle.Y + ClientRectangle.Height / 2), new SizeF(ClientRectangle.Width, ClientRectangle.Height / 2)), sf);
                    }
                }
                finally
                {
                    if (gThis != null) gThis.Dispose();
                    // Every DC from GetDC must be released with ReleaseDC, even if drawing throws.
                    ReleaseDC(Handle, dcThis); // M$ doc is specific about that
                }
                break;
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            // The control is repainted only when lines were removed, so stale overlay pixels below
            // the new end are cleared.
            if (Lines.Length < lCnt)
            {
                Invalidate();
            }
            lCnt = Lines.Length;
        }

        protected override void OnVScroll(EventArgs e)
        {
            base.OnVScroll(e);
            // Repainting on scroll redraws the overlay in its fixed position.
            this.Invalidate();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
        }

        /// <summary>
        /// Raise the WndProc event to analyze the messages coming from the OS
        /// Process paint event to allow our overlayed text to be drawn
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // The overlay is drawn after the base paint, so it lands on top of the text.
            base.WndProc(ref m);
            switch (m.Msg)
            {
                case 0x000F://WM_PAINT
                    PrintText();
                    break;
                case 0x0086: //WM_NCACTIVATE
                case 0x0085: //WM_NCPAINT
                    break;
            }
        }
    }
}
