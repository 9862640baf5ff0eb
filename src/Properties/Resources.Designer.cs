namespace WinApp.Properties
{
    /// <summary>
    /// 強型別資源類別
    /// </summary>
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan;

        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new System.Resources.ResourceManager("WinApp.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static System.Drawing.Bitmap button
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("button"); }
        }

        internal static System.Drawing.Bitmap printing
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("printing"); }
        }
    }
}
