/*
 * An empty class with no members; it holds no data.
 */
namespace AlteTix.Model
{
    public class Ticket
    {
    }
}
