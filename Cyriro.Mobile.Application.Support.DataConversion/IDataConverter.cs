/*
 * Contract for turning a model of any type into string content and back again.
 */
namespace Cyriro.Mobile.Application.Support.DataConversion
{
    public interface IDataConverter
    {
        string Serialize<T>(T model);

        T Deserialize<T>(string content);
    }
}
