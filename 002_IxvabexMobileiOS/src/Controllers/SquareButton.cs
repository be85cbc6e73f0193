using UIKit;
namespace Ixvabex.Mobile.iOS.Controllers
{
    /// <summary>
    /// 
    /// Custom Button that carries a button number
    /// </summary>
    public class SquareButton : UIButton
    {
        #region Attributes

        /// <summary>
        /// 
        /// allows for getting and setting the button number
        /// </summary>
        public int? ButtonNumber { get; set; }

        #endregion
    }
}
