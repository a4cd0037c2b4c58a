/*
 * Tests that configuration JSON binds to the data source types, and that each of the three
 * registration extensions adds one shared registry and fills it. Also checks that bound items come
 * back with their URLs and query strings parsed into pairs. Every test builds its configuration
 * from the JSON constant through an in-memory stream, so no file on disk is read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace CALLATIA.DataTransfer.Tests;

public class DataSourceRegistrationTests
{
	/// <summary>
	/// The first source has no default flag and no auth fields. The second is marked default, has a
	/// placeholder in its path that the substitution query string fills, and carries the auth
	/// fields the last test reads back.
	/// </summary>
	private const string Json = """
	{ "DataSources": { "Remote": { "Sources": [
		{ "Key": "orders", "BaseUrl": "https://api.example.test/", "UrlPath": "orders" },
		{ "Key": "stock", "IsDefault": true, "BaseUrl": "https://api.example.test", "UrlPath": "stock/{site}",
		  "UrlSubstitutionQueryString": "site=berlin", "DataAccessQueryString": "page=1",
		  "Auth_Type": "JwtToken", "Auth_Flow": "Password", "Auth_BaseUrl": "https://login.example.test", "Auth_TokenUrlPath": "oauth2/token",
		  "Auth_AuthenticationQueryString": "username={username}&scope=api" }
	] } } }
	""";

	private static IConfiguration Configuration(string json = Json) =>
		new ConfigurationBuilder().AddJsonStream(new MemoryStream(Encoding.UTF8.GetBytes(json))).Build();

	private static List<RemoteDataSourcesConfigurationItem> Items() =>
		Configuration().GetSection("DataSources:Remote:Sources").Get<List<RemoteDataSourcesConfigurationItem>>()!;

	[Fact]
	public void BindsTheDataSourcesSectionAndFindsTheDefault()
	{
		var remote = Configuration().GetSection(RemoteDataSourcesConfiguration.DataSources).Get<RemoteDataSourcesConfiguration>()!;
		var plain = Configuration().GetSection(DataSourcesConfiguration.DataSources).Get<DataSourcesConfiguration>()!;
		// With the only IsDefault flag removed, the test expects no default at all, unlike the
		// registry, which falls back to the first source.
		var noDefault = Configuration(Json.Replace("\"IsDefault\": true,", "")).GetSection("DataSources").Get<DataSourcesConfiguration>()!;

		Assert.Equal("stock", remote.GetDefaultDatabaseSource()?.Key);
		Assert.Equal(2, remote.Remote?.Sources?.Count);
		Assert.Equal("stock", plain.GetDefaultDatabaseSource()?.Key);
		Assert.Null(noDefault.GetDefaultDatabaseSource());
		// A configuration with no Remote section gives null rather than throwing.
		Assert.Null(new RemoteDataSourcesConfiguration().GetDefaultDatabaseSource());
	}

	/// <summary>
	/// Each row calls one registration overload: the items as a RemoteDataSource sequence, the
	/// plain entry point that takes nullable input, and the item-list overload.
	/// </summary>
	public static IEnumerable<object[]> Registrations() => new[]
	{
		new object[] { (Func<IServiceCollection, IEnumerable<RemoteDataSourcesConfigurationItem>?, IServiceCollection>)((s, d) => s.AddRemoteDataSourcesToRegistry((IEnumerable<RemoteDataSource>?)d!)) },
		new object[] { (Func<IServiceCollection, IEnumerable<RemoteDataSourcesConfigurationItem>?, IServiceCollection>)((s, d) => s.AddDataSourcesToRegistry(d)) },
		new object[] { (Func<IServiceCollection, IEnumerable<RemoteDataSourcesConfigurationItem>?, IServiceCollection>)((s, d) => s.AddRemoteDataSourcesToRegistry(d!)) },
	};

	[Theory]
	[MemberData(nameof(Registrations))]
	public void RegistersSourcesAndFillsAnExistingRegistryInPlace(Func<IServiceCollection, IEnumerable<RemoteDataSourcesConfigurationItem>?, IServiceCollection> register)
	{
		var services = new ServiceCollection();
		// Null and empty input must leave the collection untouched, so nothing is registered until
		// there is a source.
		register(services, null);
		register(services, new List<RemoteDataSourcesConfigurationItem>());
		Assert.Empty(services);

		var first = new RemoteDataSourcesConfigurationItem { Key = "first" };
		register(services, new[] { first, new RemoteDataSourcesConfigurationItem { Key = "marked", IsDefault = true } });
		var registry = services.BuildServiceProvider().GetRequiredService<IRemoteDataSourceRegistry<RemoteDataSource>>();
		Assert.Equal("marked", registry.DefaultDataSourceKey);

		// A later call must not add a second descriptor; the same registry instance must come back
		// from a new provider with the new key added, so registration fills the existing singleton
		// in place.
		register(services, new[] { new RemoteDataSourcesConfigurationItem { Key = "later" } });
		Assert.Single(services);
		Assert.Same(registry, services.BuildServiceProvider().GetRequiredService<IRemoteDataSourceRegistry<RemoteDataSource>>());
		Assert.Equal(new[] { "first", "later", "marked" }, registry.GetAll()!.Select(x => x.Key).OrderBy(x => x));

		var unmarked = new ServiceCollection();
		register(unmarked, new[] { first });
		Assert.Equal("first", unmarked.BuildServiceProvider().GetRequiredService<IRemoteDataSourceRegistry<RemoteDataSource>>().DefaultDataSourceKey);

		// When the registry is registered by type rather than as an instance, it must still hold
		// the source once resolved.
		var byType = new ServiceCollection().AddSingleton<IRemoteDataSourceRegistry<RemoteDataSource>, RemoteDataSourceRegistry<RemoteDataSource>>();
		register(byType, new[] { first });
		Assert.True(byType.BuildServiceProvider().GetRequiredService<IRemoteDataSourceRegistry<RemoteDataSource>>().ContainsKey("first"));
	}

	[Fact]
	public void ConfigurationItemsComeBackWithTheirQueryStringsParsed()
	{
		var registry = new ServiceCollection().AddRemoteDataSourcesToRegistry(Items()).BuildServiceProvider()
			.GetRequiredService<IRemoteDataSourceRegistry<RemoteDataSource>>();

		var stock = registry.Get("stock");
		// The path's placeholder is filled from the substitution query string and joined to the
		// base without a doubled slash.
		Assert.Equal("https://api.example.test/stock/berlin", stock.GenerateUrl());
		Assert.Equal(new KeyValuePair<string, string>("page", "1"), Assert.Single(stock.DataAccessParams!));
		Assert.Equal(RemoteDataSourceAuthenticationType.JwtToken, stock.Authentication?.Type);
		// Parameters keep their query string order, and the {username} value is left as written
		// until login data is injected.
		Assert.Equal(new[] { "username", "scope" }, stock.Authentication!.AuthenticationParams.Select(x => x.Key));
		Assert.Equal("https://login.example.test/oauth2/token", stock.Authentication.GenerateUrl());
		Assert.Null(registry.Get("orders").Authentication);
	}
}
