/*
 * Gives access to resources embedded in the assembly under the name PrineRex.Properties.Resources.
 * The shared ResourceManager is built on the first read and reused by every later one.
 * NSFtoMsgConverter reads its string through that manager and gets null if the resource has no
 * such name.
 */
namespace PrineRex.Properties
{
    /// <summary>
    /// Strongly typed access to Properties/Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan;

        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new System.Resources.ResourceManager("PrineRex.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// The licence library's product configuration.
        /// </summary>
        internal static string NSFtoMsgConverter
        {
            get { return ResourceManager.GetString("NSFtoMsgConverter"); }
        }
    }
}
