using System;
using com.shephertz.app42.paas.sdk.csharp;

/// <summary>
/// App42 callback that hands a success to ok and an exception to failed.
/// </summary>
public class CloudResponse : App42CallBack
{
    private Action<object> _ok;
    private Action<object> _failed;

    public CloudResponse(Action<object> ok, Action<object> failed)
    {
        _ok = ok;
        _failed = failed;
    }

    public void OnSuccess(object response)
    {
        _ok(response);
    }

    public void OnException(Exception ex)
    {
        _failed(ex);
    }
}
