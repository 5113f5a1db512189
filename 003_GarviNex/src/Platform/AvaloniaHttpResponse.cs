/*
 * Carries a result value and an optional exception; success means only that no error was given, so
 * a null value still counts as success.
 */
using AlvoTro.Platform;

namespace GarviNex.Platform;

public class AvaloniaHttpResponse<T>: IHttpResponse<T> {
    private T? _value;
    private Exception? _error;    

    public bool IsSuccess {
        get { return _error == null; }
    }

    public T? Value {
        get { return _value; }
    }

    public Exception? Error {
        get { return _error; }
    }

    public AvaloniaHttpResponse(T? value, Exception? error = null) {
        _value = value;
        _error = error;
    }
}
