/*
 * Declares a callback delegate that receives an IDataLoaderResult.
 */
namespace PowerLanguage
{
    public delegate void LoadDataCallback(IDataLoaderResult Result);
}
