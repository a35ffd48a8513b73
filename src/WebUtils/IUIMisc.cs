 
namespace WebUtils
{
    /// <summary>
    /// IUIMisc interface to allow update of UIAutomation tree and access control properties from custom controls
    /// </summary>
    public interface IUIMisc : System.Windows.Forms.IWin32Window
    {
        /// <summary>
        /// Highlight the text with specified parameters. Parameters actuall represent coordinates within 2D-table
        /// </summary>
        /// <param name="line"></param>
        /// <param name="col"></param>
        /// <param name="firstVisibleLine"></param>
        void SynchronizeText(int line, int col, int firstVisibleLine);

        /// <summary>
        /// Property returns string of language, custom control is supposed to track
        /// </summary>
        string ToLanguage
        {
            get;
        }

        /// <summary>
        /// Property to determine if custom control is ready for tsynchromizing text=highlighting
        /// </summary>
        bool IsReady
        {
            // SelectionChanged does not forward the caret position while this returns false.
            get;
        }
    }
}
