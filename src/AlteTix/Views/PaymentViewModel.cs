/*
 * An empty class with no members; it holds no payment state.
 */
namespace AlteTix.Views
{
    public class PaymentViewModel
    {
    }
}
