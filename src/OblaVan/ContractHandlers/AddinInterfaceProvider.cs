/*
 * Gives command classes one factory: it returns _addinInterface when that is set, and otherwise a
 * new AddinInterface on each call.
 */
namespace OblaVan.ContractHandlers
{
    public class AddinInterfaceProvider
    {
        protected static IAddinInterface _addinInterface;

        public static IAddinInterface CreateNewAddinInterface()
        {
            return _addinInterface ?? new AddinInterface();
        }

    }
}
