// Stand-in for the ObveTia licence web service (WebLic), which can't be reached here.
// Like a licence server that knows no licence, it refuses every code: the answer has a
// <status> other than 1 and a <message>, never a <code>.
using System.Security;

namespace ObveTia.WebLic
{
    public class WebLic
    {
        public string HasLicence(string product, string company, string version, string user, string computer, string domain, string lacCode, int count, bool check)
        {
            return "<licence><status>10</status><message>Licenskode " + SecurityElement.Escape(lacCode)
                + " ikke fundet for " + SecurityElement.Escape(product) + "</message></licence>";
        }

        public void FreeLicByCode(long code)
        {
        }
    }
}
