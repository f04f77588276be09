using System;
using System.IO;
using Plugin.Settings;
using Stubs.Servers;
using Xunit;

/// <summary>
/// One back-office service stand-in for all service tests, which run one at a time: ServiceUrl is an app setting.
/// </summary>
public class ServiceFixture : IDisposable
{
    public ServiceFixture()
    {
        Environment.SetEnvironmentVariable("SETTINGS_FILE", Path.Combine(Path.GetTempPath(), $"settings-{Guid.NewGuid()}.json"));
        Service = new BackOfficeService(0, BackOfficeService.DefaultDataFile);
        CrossSettings.Current.AddOrUpdateValue("ServiceUrl", Service.Url);
    }

    public BackOfficeService Service { get; }

    public void Dispose()
    {
        Service.Dispose();
    }
}

[CollectionDefinition("service")]
public class ServiceCollection : ICollectionFixture<ServiceFixture>
{
}
