/*
 * A plain holder for a zone name, which starts as an empty string rather than null.
 */
using CalraVia.SdcComponent;

namespace CalraVia.TelveRix
{
    class ProfileModel
    {
          private string zone = "";
          public ProfileModel()
          {
          }
          public string Zone
          {
            get
            {
                return zone;
            }

            set
            {
                zone = value;
            }
          }
    }
}
