/*
 * Checks a typed password. Assigning Password succeeds only when the value equals the one given to
 * the constructor, and throws an ApplicationException with a localized message for empty or
 * mismatched input. The getter returns an empty string, and the static pw field is shared and
 * separate.
 */
namespace DbControl.Model
{
    public class LoginObject
    {
        public static string pw;
        private string password;

        public string Password
        {
            get { return ""; }
            set {
                if (string.IsNullOrEmpty(value))
                {
                    throw new System.ApplicationException(LangResource.LangResource.MsgLoginPassword);
                } 
                if (value.Equals(password)) {
                    password = value;
                } 
                else 
                {
                    throw new System.ApplicationException(LangResource.LangResource.MsgLoginFail);
                }
            }
        }

        public LoginObject() { }

        public LoginObject(string inputPW)
        {
            password = inputPW;
        }

        public static void SetStaticPW(string inputPW)
        {
            pw = inputPW;
        }
    }
}
