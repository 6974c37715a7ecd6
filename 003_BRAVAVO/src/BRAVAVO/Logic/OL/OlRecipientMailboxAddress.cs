/*
 * Extends the MimeKit mailbox address with a mutable integer Type, set at construction; name and
 * address go to the base class unchanged.
 */
using MimeKit;

namespace BRAVAVO.Logic.OL
{
    public class OlRecipientMailboxAddress : MailboxAddress
    {
        private int _type;
        public OlRecipientMailboxAddress(string name, string address, int type) : base(name, address)
        {
            Type = type;
        }

        public int Type
        {
            get => _type;
            set => _type = value;
        }
    }
}
