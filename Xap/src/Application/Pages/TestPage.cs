/*
 * Declares an empty page type with only a parameterless constructor.
 */
namespace Xap.Application.Pages
{
    public class TestPage : Page
    {
        public TestPage()
        {
        }
    }
}
