/*
 * File variant of W2k8OaEvent. It chooses which field keys to read for each event id it supports,
 * and decodes access text as file rights through AdevtParser.ParseFileAccess.
 */
namespace SCMLib.EventAnalysis.Events.ObjectAccess.FileAccess
{
    internal class W2k8FileEvent : W2k8OaEvent
    {
        public W2k8FileEvent(ParsedEventBase peb)
            : base(peb)
        {
        }

        /// <summary>
        /// Id 4656 reads a requested-mask key and 4663 reads a used-mask key. Id 4658 sets only the
        /// user, domain and handle keys. Any other id leaves every key unchanged.
        /// </summary>
        protected override void SetKeys()
        {
            if (EventId == 4656)
            {
                ClientUserKey = af.xh(-1183000501);
                ClientDomainKey = af.xh(-1183002427);
                ObjectTypeKey = af.xh(-1183051491);
                ObjectNameKey = af.xh(-1183050561);
                HandleIdKey = af.xh(-1183049910);
                RequestedMaskKey = af.xh(-1183051702);
            }
            else if (EventId == 4663)
            {
                ClientUserKey = af.xh(-1183000501);
                ClientDomainKey = af.xh(-1183002427);
                HandleIdKey = af.xh(-1183049910);
                UsedMaskKey = af.xh(-1183049883);
                ObjectTypeKey = af.xh(-1183051491);
                ObjectNameKey = af.xh(-1183050561);
            }
            else if (EventId == 4658)
            {
                ClientUserKey = af.xh(-1183000501);
                ClientDomainKey = af.xh(-1183002427);
                HandleIdKey = af.xh(-1183051491);
            }
        }

        protected override int ParseAccessMask(string accessMask)
        {
            return AdevtParser.ParseFileAccess(accessMask);
        }
    }
}
