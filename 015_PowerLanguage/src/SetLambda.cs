/*
 * Generic delegate that takes a single value of type T and returns nothing.
 */
namespace PowerLanguage
{
    public delegate void SetLambda<T>(T value);
}
