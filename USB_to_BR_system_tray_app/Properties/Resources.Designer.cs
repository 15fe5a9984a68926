namespace USB_to_BR_system_tray_app.Properties
{
    /// <summary>
    ///   A strongly-typed resource class for the images in Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("USB_to_BR_system_tray_app.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap ANDiPro
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("ANDiPro"); }
        }

        internal static global::System.Drawing.Bitmap quit
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("quit"); }
        }

        internal static global::System.Drawing.Bitmap help
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("help"); }
        }

        internal static global::System.Drawing.Bitmap logo
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("logo"); }
        }
    }
}
