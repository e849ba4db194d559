/*
 * Exposes one static AppResources instance through a read-only instance property.
 */
using Project.Resources;

namespace Project
{
    public class XResources
    {
        private static AppResources _x = new AppResources();

        public AppResources X
        {
            get { return _x; }
        }
    }
}
