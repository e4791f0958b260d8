// Does the host's part and no more: hands the plug-in the host's log and operation service,
// creates the plug-in and disposes it.
using Plugin.BeInTouch.App;
using Stubs.Host;

Resto.Front.Api.PluginContext.Log = new ConsoleLog();
Resto.Front.Api.PluginContext.Operations = new InMemoryOperationService();
using (new BeInTouchPlugin())
{
}
