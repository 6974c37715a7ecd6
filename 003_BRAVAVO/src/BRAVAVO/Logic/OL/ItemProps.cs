/*
 * Carries two flags, set at construction and changeable later, for encrypting and for signing an
 * item.
 */
namespace BRAVAVO.Logic.OL
{
    public class ItemProps
    {
        public bool Encrypt { get; set; }
        public bool Sign { get; set; }

        public ItemProps(bool encrypt, bool sign)
        {
            Encrypt = encrypt;
            Sign = sign;
        }
    }
}
