/*
 * Declares a public class whose only member is an empty parameterless constructor.
 */
namespace MobileUI
{
    public class MyClass
    {
        public MyClass()
        {
        }
    }
}
