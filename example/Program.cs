/*
 * Reads remote data source entries from appsettings.json beside the binary, registers them through
 * the service collection extension, then resolves the registry and prints the default key and each
 * source's generated URL. When run with exactly six arguments, it also builds a transfer client
 * for the named protocol and lists one remote directory. Any other non-empty argument list prints
 * the usage line instead.
 */
using System;
using System.Collections.Generic;
using CALLATIA.DataTransfer;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

// Bind the configured sources, register them and print what the registry holds.
var configuration = new ConfigurationBuilder().SetBasePath(AppContext.BaseDirectory).AddJsonFile("appsettings.json").Build();
var items = configuration.GetSection("DataSources:Remote:Sources").Get<List<RemoteDataSourcesConfigurationItem>>();
var registry = new ServiceCollection().AddRemoteDataSourcesToRegistry(items!).BuildServiceProvider()
    .GetRequiredService<IRemoteDataSourceRegistry<RemoteDataSource>>();

Console.WriteLine($"Default source: {registry.DefaultDataSourceKey}");
foreach (var source in registry.GetAll())
{
    Console.WriteLine($"{source.Key}: {source.GenerateUrl()}");
    // Sources bound without auth fields carry a null Authentication, as the registration tests
    // expect, so only the others print a token endpoint.
    if (source.Authentication is not null)
        Console.WriteLine($"  token endpoint: {source.Authentication.GenerateUrl()}");
}

// Given <FTP|SFTP> <host> <port> <user> <password> <directory>, list that directory's files.
if (args.Length == 6)
{
    var cp = new ConnectionParams
    {
        Proto = Enum.Parse<DistributionMethod>(args[0], true),
        Host = args[1],
        Port = int.Parse(args[2]),
        Username = args[3],
        Password = args[4]
    };
    using var transfer = new RemoteTransfer(cp);
    foreach (var file in await transfer.Handler.GetFileListingAsync(args[5]))
        Console.WriteLine($"{file.FullName}  {file.Modified:u}");
}
else if (args.Length > 0)
{
    Console.WriteLine("Usage: <FTP|SFTP> <host> <port> <user> <password> <directory>");
}
