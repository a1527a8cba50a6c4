// Stand-in for the maker's licence server client (the server can't be had): it always refuses.
namespace Squirrels
{
    public interface ISQLicenseValidationCallback
    {
        void PhoneHomeCompleted(bool accepted);
        void ValidateBLCompleted(bool accepted);
    }

    public class SQLicenseValidation
    {
        readonly ISQLicenseValidationCallback Callback;

        public SQLicenseValidation(ISQLicenseValidationCallback callback)
        {
            Callback = callback;
        }

        public void PhoneHome(string license, string version)
        {
            Callback?.PhoneHomeCompleted(false);
        }

        public void ValidateBL(string license, string version)
        {
            Callback?.ValidateBLCompleted(false);
        }
    }
}
