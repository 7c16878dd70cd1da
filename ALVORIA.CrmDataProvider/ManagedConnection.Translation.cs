using CrmTranslator;

namespace ALVORIA.CrmDataProvider
{
    public partial class ManagedConnection
    {
        private Translator defaultTranslator;

        /// <summary>
        /// The translator of the connection, in the language of its product's settings; made anew
        /// when the connection gets other parameters or another product.
        /// </summary>
        public Translator DefaultTranslator
        {
            get
            {
                if (defaultTranslator == null || defaultTranslator.Parameters != InitParameters || defaultTranslator.Product != Product)
                {
                    defaultTranslator = new Translator(this);
                }
                return defaultTranslator;
            }
        }
    }
}
