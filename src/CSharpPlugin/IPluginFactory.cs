/*
 * Declares one method that turns an IClient into an untyped object result.
 */
using DXP;

namespace CSharpPlugin;

public interface IPluginFactory
{
    object InvokePluginFactory(IClient client);
}
