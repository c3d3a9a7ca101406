/*
 * Product name plus one-based id; setDefaults names it from a zero-based count plus one.
 */
namespace SOLNONEX.COT.Shared
{
    public class Product
    {
        public string name { get; set; }
        public int id { get; set; }

        public void setDefaults(int count)
        {
            this.name = Statics.DefaultProductNamePrefix + (count + 1);
        }
    }
}
