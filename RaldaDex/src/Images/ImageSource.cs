using System;
using System.Web;
using System.Web.UI;


namespace RaldaDex.Images
{
    /// <summary>
    /// Use this class to return common images from the CORE. Some of the methods do require a page class.
    /// </summary>
    public class ImageSource
    {
        /// <summary>
        /// This returns the Torvatec banner used on many of the workflow applications.
        /// </summary>
        /// <param name="webPage">The web page.</param>
        /// <returns>System.String.</returns>
        public static string GetTorvatecBanner(Page webPage)
        {
            // The type decides which assembly the resource is looked up in: the one that compiles
            // this class. Moving the class to another assembly, or embedding the images elsewhere,
            // breaks every method here.
            var t = typeof(ImageSource);
            // The name must match the embedded resource name exactly, case included, and the
            // assembly must declare a WebResource attribute for it, or the URL will not return the
            // image. A null page throws NullReferenceException.
            return webPage.ClientScript.GetWebResourceUrl(t, "RaldaDex.Images.Torvatec-Banner.jpg");
        }

        /// <summary>
        /// This returns the Torvatec 60 by 60 logo.
        /// </summary>
        /// <param name="webPage">The web page.</param>
        /// <returns>System.String.</returns>
        public static string GetTorvatecLogo60X60(Page webPage)
        {
            var t = typeof(ImageSource);
            // Every method follows the same pattern and only the resource name differs, so adding
            // an image means embedding the file, declaring it, and copying one of these methods
            // with the new name.
            return webPage.ClientScript.GetWebResourceUrl(t, "RaldaDex.Images.TorvatecLogo-60x60.jpg");
        }

        /// <summary>
        /// This returns the dialog error 48 by 48 image.
        /// </summary>
        /// <param name="webPage">The web page.</param>
        /// <returns>System.String.</returns>
        public static string GetDialogError48X48(Page webPage)
        {
            // The 48 pixel dialog images carry a "-48" suffix while the 16 pixel ones have none;
            // keep that pairing when adding a size.
            var t = typeof(ImageSource);
            return webPage.ClientScript.GetWebResourceUrl(t, "RaldaDex.Images.dialog-error-48.png");
        }

        /// <summary>
        /// This returns the dialog error 16 by 16 image.
        /// </summary>
        /// <param name="webPage">The web page.</param>
        /// <returns>System.String.</returns>
        public static string GetDialogError16X16(Page webPage)
        {
            var t = typeof(ImageSource);
            return webPage.ClientScript.GetWebResourceUrl(t, "RaldaDex.Images.dialog-error.png");
        }

        /// <summary>
        /// This returns the dialog info 48 by 48 image.
        /// </summary>
        /// <param name="webPage">The web page.</param>
        /// <returns>System.String.</returns>
        public static string GetDialogInfo48X48(Page webPage)
        {
            var t = typeof(ImageSource);
            return webPage.ClientScript.GetWebResourceUrl(t, "RaldaDex.Images.dialog-info-48.png");
        }

        /// <summary>
        /// This returns the dialog info 16 by 16 image.
        /// </summary>
        /// <param name="webPage">The web page.</param>
        /// <returns>System.String.</returns>
        public static string GetDialogInfo16X16(Page webPage)
        {
            var t = typeof(ImageSource);
            return webPage.ClientScript.GetWebResourceUrl(t, "RaldaDex.Images.dialog-info.png");
        }

        /// <summary>
        /// This returns the dialog warning 48 by 48 image.
        /// </summary>
        /// <param name="webPage">The web page.</param>
        /// <returns>System.String.</returns>
        public static string GetDialogWarning48X48(Page webPage)
        {
            var t = typeof(ImageSource);
            return webPage.ClientScript.GetWebResourceUrl(t, "RaldaDex.Images.dialog-warning-48.png");
        }

        /// <summary>
        /// This returns the dialog warning 16 by 16 image.
        /// </summary>
        /// <param name="webPage">The web page.</param>
        /// <returns>System.String.</returns>
        public static string GetDialogWarning16X16(Page webPage)
        {
            var t = typeof(ImageSource);
            return webPage.ClientScript.GetWebResourceUrl(t, "RaldaDex.Images.dialog-warning.png");
        }

        /// <summary>
        /// This returns the dialog check mark 48 by 48 image.
        /// </summary>
        /// <param name="webPage">The web page.</param>
        /// <returns>System.String.</returns>
        public static string GetDialogCheck48X48(Page webPage)
        {
            var t = typeof(ImageSource);
            return webPage.ClientScript.GetWebResourceUrl(t, "RaldaDex.Images.dialog-ok-48.png");
        }

        /// <summary>
        /// This returns the dialog check mark 16 by 16 image.
        /// </summary>
        /// <param name="webPage">The web page.</param>
        /// <returns>System.String.</returns>
        public static string GetDialogCheck16X16(Page webPage)
        {
            var t = typeof(ImageSource);
            return webPage.ClientScript.GetWebResourceUrl(t, "RaldaDex.Images.dialog-ok.png");
        }

        /// <summary>
        /// This returns the dialog question mark 48 by 48 image.
        /// </summary>
        /// <param name="webPage">The web page.</param>
        /// <returns>System.String.</returns>
        public static string GetDialogQuestion48X48(Page webPage)
        {
            var t = typeof(ImageSource);
            return webPage.ClientScript.GetWebResourceUrl(t, "RaldaDex.Images.dialog-question-48.png");
        }

        /// <summary>
        /// This returns the dialog question mark 16 by 16 image.
        /// </summary>
        /// <param name="webPage">The web page.</param>
        /// <returns>System.String.</returns>
        public static string GetDialogQuestion16X16(Page webPage)
        {
            var t = typeof(ImageSource);
            return webPage.ClientScript.GetWebResourceUrl(t, "RaldaDex.Images.dialog-question.png");
        }

        /// <summary>
        /// This returns the mail icon 16 by 16 image.
        /// </summary>
        /// <param name="webPage">The web page.</param>
        /// <returns>System.String.</returns>
        public static string GetMailIcon16X16(Page webPage)
        {
            var t = typeof(ImageSource);
            return webPage.ClientScript.GetWebResourceUrl(t, "RaldaDex.Images.Mail-16-16x16.png");
        }

        /// <summary>
        /// This returns the mail icon 32 by 32 image.
        /// </summary>
        /// <param name="webPage">The web page.</param>
        /// <returns>System.String.</returns>
        public static string GetMailIcon32X32(Page webPage)
        {
            var t = typeof(ImageSource);
            // Only a URL string is built here; the image is served on a later request through the
            // resource handler, so no file is read in this call.
            return webPage.ClientScript.GetWebResourceUrl(t, "RaldaDex.Images.Mail-16-32x32.png");
        }
    }
}
