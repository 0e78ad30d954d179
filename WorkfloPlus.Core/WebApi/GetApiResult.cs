/*
 * Adds a typed payload to the API result; it stays default unless assigned.
 */
namespace WorkfloPlus.Core.WebApi
{
    public class GetApiResult<T> : ApiResult
    {
        public T? Result { get; set; }
    }
}
