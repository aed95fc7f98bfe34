/*
 * Holds the location details of one box, identified by numeric ID and box number, as event data;
 * the constructor sets every property, and all properties stay settable afterwards.
 */
namespace ObbeNia.SignalREventArgs
{
    public class BoxLocationArgs
    {
        public BoxLocationArgs(long boxId, string boxNo, double latitude, double longitude, int radius, string address)
        {
            BoxId = boxId;
            BoxNo = boxNo;
            Latitude = latitude;
            Longitude = longitude;
            Radius = radius;
            Address = address;
        }

        public long BoxId { get; set; }
        public string BoxNo { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public int Radius { get; set; }
        public string Address { get; set; }
    }
}
