namespace Collector.Properties
{
    /// <summary>
    /// Resources.resx の画像 (TestForm の背景とロゴ)
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("Collector.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap PRISMA_400
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("PRISMA_400"); }
        }

        internal static global::System.Drawing.Bitmap _002_images_warehouse
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("_002_images_warehouse"); }
        }
    }
}
