/*
 * Callback type that receives one ColorValidatorPartUIBehaviour and returns nothing.
 */
namespace PriviNex.UI
{
    public delegate void PartValidatorUIDelegate(ColorValidatorPartUIBehaviour colorValidatorPartUI);
}
