using System;
namespace TeleportEverything.ConfigurationUi;
internal sealed partial class ConfigurationPanel : IDisposable
{
}
