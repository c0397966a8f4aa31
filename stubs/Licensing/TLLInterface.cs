// Stand-in for the licence library, which is not served here. It validates no licence and holds
// no key: the program stays in its demo mode. See README.md.
namespace TreeksLicensingLibrary2.EasyIntegration
{
    public class TLLInterface
    {
        public TLLInterface(string productConfiguration, string licenseKey, bool checkOnline)
        {
        }
    }
}
