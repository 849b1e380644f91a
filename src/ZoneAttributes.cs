/*
 * Plain data holder for a zone's description, address and heating load.
 */
namespace CalraVia.TelveRix

{
    public class ZoneAttributes
    {
        public string Desc {get;set;}
        public string Address {get;set;}
        public int HeatingLoad {get;set;}
    }
}
