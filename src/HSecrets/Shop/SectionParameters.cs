/*
 * Wraps a single shop section value in a mutable reference type.
 */
namespace HSecrets.Shop
{
    public class SectionParameters
    {
        public ShopSection Section;
    }
}
