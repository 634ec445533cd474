/*
 * A row type and an in-memory type with the same six fields. Parse copies each row field across
 * unchanged.
 */
using System;

namespace WelmeTor.Format.Resources
{
    public class UGCRow
    {
        public string _id { get; set; }
        public string uid { get; set; }
        public string type { get; set; }
        public string parameters { get; set; }
        public DateTime updateTime { get; set; }
        public int disabled { get; set; }
        public UGC Parse()
        {
            return new UGC
            {
                _id = _id,uid = uid,type = type,parameters = parameters,updateTime =updateTime, disabled = disabled
            };
        }
    }

    public class UGC
    {
        public string _id;
        public string uid;
        public string type;
        public string parameters;
        public DateTime updateTime;
        public int disabled;

        public UGC()
        {
            // The defaults are fixed placeholder strings, a zero disabled flag, and
            // DateTime.MinValue as the update time.
            _id = "00001"; uid = "00001";type = "NIL"; parameters = "NIL";updateTime = new DateTime(); disabled = 0;
        }
    }
}
