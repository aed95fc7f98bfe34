/*
 * Holds the parameters of an alarm query for one box: its number and uid, a time window, a result
 * limit, a name and a code.
 */
using System;

namespace ObbeNia
{
    public class GetAlamrEventArgs
    {
        /// <summary>
        /// Every value is copied as given without checks, and the public setters let them change
        /// later.
        /// </summary>
        public GetAlamrEventArgs(string boxNo, long boxUid, DateTime beginTime, DateTime endTime, int limit, string name, string code)
        {
            BoxNo = boxNo;
            BoxUid = boxUid;
            BeginTime = beginTime;
            EndTime = endTime;
            Limit = limit;
            Name = name;
            Code = code;
        }

        public string BoxNo { get; set; }

        public long BoxUid { get; set; }

        public DateTime BeginTime { get; set; }

        public DateTime EndTime { get; set; }
        
        public int Limit { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }
    }
}
