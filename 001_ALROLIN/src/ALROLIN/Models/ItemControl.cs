/*
 * Pairs a property name with the label shown for it when FormulaireIsValid finds that field empty.
 */
namespace ALROLIN.Models
{
    public class ItemControl
    {
        public string FieldName { get; set; }

        public string TextUser { get; set; }
    }
}
