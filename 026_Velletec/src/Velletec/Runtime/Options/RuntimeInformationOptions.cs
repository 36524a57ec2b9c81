/*
 * Runtime information settings. UnitTesting starts as a default instance, but its setter accepts
 * null, which the post-configure step later replaces.
 */
namespace Velletec.Runtime.Options
{
    public class RuntimeInformationOptions
    {
        private UnitTestingOptions _unitTesting = new UnitTestingOptions();

        public UnitTestingOptions UnitTesting
        {
            get
            {
                return _unitTesting;
            }
            set
            {
                _unitTesting = value;
            }
        }
    }
}
