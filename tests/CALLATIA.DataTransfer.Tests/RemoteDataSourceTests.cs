/*
 * Unit tests for the registry, the URL and query string helpers, and authentication building, all
 * run in memory. Pair keeps the expected key and value lists short.
 */
using System;
using System.Collections.Generic;

namespace CALLATIA.DataTransfer.Tests;

public class RemoteDataSourceTests
{
	private static KeyValuePair<string, string> Pair(string key, string value) => new(key, value);

	[Fact]
	public void RegistryLooksUpByKeyWithoutCaseAndFallsBackToTheDefaultKey()
	{
		// The constructor argument sets the default key. Keys ignore case, so adding MAIN after
		// Main fails and main finds the same object.
		var registry = new RemoteDataSourceRegistry<RemoteDataSource>("Main");
		var main = new RemoteDataSource { Key = "Main" };
		Assert.True(registry.TryAdd("Main", main));
		Assert.False(registry.TryAdd("MAIN", new RemoteDataSource { Key = "MAIN" }));

		// A null key falls back to the default. An unknown key throws from Get but only returns
		// false from TryGet.
		Assert.Same(main, registry.Get(null));
		Assert.Same(main, registry.DefaultDataSource);
		Assert.Same(main, registry["main"]);
		Assert.Throws<KeyNotFoundException>(() => registry.Get("unknown"));
		Assert.False(registry.TryGet("unknown", out _));
		Assert.Null(new RemoteDataSourceRegistry<RemoteDataSource>().DefaultDataSource);
	}

	[Fact]
	public void RegistryAddsUpdatesAndRemoves()
	{
		var registry = new RemoteDataSourceRegistry<RemoteDataSource>();
		var a = new RemoteDataSource { Key = "a" };
		var b = new RemoteDataSource { Key = "b" };

		Assert.Same(a, registry.GetOrAdd("a", a));
		// The key already exists under another case, so the factory is not used and a stays.
		Assert.Same(a, registry.GetOrAdd("A", _ => b));
		Assert.Same(b, registry.AddOrUpdate("a", b, (_, _) => b));
		// TryUpdate replaces a value only when the current value equals the comparison value. Here
		// the current value is b, so comparing with a fails, and comparing with b swaps it back to
		// a.
		Assert.False(registry.TryUpdate("a", a, a));
		Assert.True(registry.TryUpdate("a", a, b));
		Assert.Same(b, registry.AddOrUpdate("b", _ => b, (_, _) => a));
		Assert.True(registry.TryRemove("B", out var removed));
		Assert.Same(b, removed);
		Assert.False(registry.Remove("b"));
		Assert.Equal(1, registry.Count);
		registry.Clear();
		Assert.Empty(registry.GetAll()!);
	}

	[Fact]
	public void QueryStringsParseAndWriteBack()
	{
		// Example: the leading ? is skipped, %20 decodes to a space, d= with an empty value is
		// dropped, and e=f=g splits at the first = only.
		Assert.Equal(new[] { Pair("a", "1"), Pair("b c", "x y"), Pair("e", "f=g") }, RemoteDataSource.QueryStringToParams("?a=1&b%20c=x%20y&d=&e=f=g"));
		Assert.Null(RemoteDataSource.QueryStringToParams(""));
		// Writing back encodes a space as + and & as %26. An empty list gives null, as does
		// parsing an empty string.
		Assert.Equal("q=a+b&k=x%26y", RemoteDataSource.ParamsToQueryString(new() { Pair("q", "a b"), Pair("k", "x&y") }));
		Assert.Null(RemoteDataSource.ParamsToQueryString(new()));
	}

	[Fact]
	public void GenerateUrlJoinsSlashesAndReplacesPlaceholders()
	{
		var source = new RemoteDataSource { BaseUrl = "https://h/api/", UrlPath = "/stock/{site}/{day}", UrlSubstitutionParams = new() { Pair("site", "berlin"), Pair("day", "mon") } };

		// The base's trailing slash and the path's leading slash merge into one, and each {name}
		// is replaced by its pair's value.
		Assert.Equal("https://h/api/stock/berlin/mon", source.GenerateUrl());
		// With null substitutions and an empty path, only the base remains, with its trailing
		// slash trimmed.
		Assert.Equal("https://h", RemoteDataSource.GenerateUrl(null!, "https://h/", ""));
	}

	[Theory]
	[InlineData(RemoteDataSourceAuthenticationFlow.Implicit, "implicit")]
	[InlineData(RemoteDataSourceAuthenticationFlow.Hybrid, "hybrid")]
	[InlineData(RemoteDataSourceAuthenticationFlow.Password, "password")]
	[InlineData(RemoteDataSourceAuthenticationFlow.ClientCredentials, "client_credentials")]
	[InlineData(RemoteDataSourceAuthenticationFlow.None, null)]
	public void GrantTypeFollowsTheFlow(RemoteDataSourceAuthenticationFlow flow, string? grantType)
	{
		Assert.Equal(grantType, new RemoteDataSourceAuthentication { Flow = flow }.GrantType);
	}

	[Fact]
	public void AuthenticationInjectsLoginDataAndBuildsTheTokenUrl()
	{
		var auth = new RemoteDataSourceAuthentication
		{
			User = "ann", Password = "secret", BaseUrl = "https://login/{tenant}/", TokenUrlPath = "oauth2/token",
			AuthenticationParams = new() { Pair("username", "{username}"), Pair("password", "{password}"), Pair("scope", "") },
			UrlSubstitutionParams = new() { Pair("tenant", "t1") }
		};

		auth.InjectLoginDataIntoAuthenticationParams();

		// The {username} and {password} values take the User and Password fields. Other values,
		// empty ones included, are left as they are.
		Assert.Equal(new[] { Pair("username", "ann"), Pair("password", "secret"), Pair("scope", "") }, auth.AuthenticationParams);
		// Substitutions apply to the base URL too, so {tenant} becomes t1 before the token path is
		// appended.
		Assert.Equal("https://login/t1/oauth2/token", auth.GenerateUrl());
	}

	[Fact]
	public void GenerateAuthenticationKeepsOrRebuildsAsFlagged()
	{
		var existing = new RemoteDataSourceAuthentication { Type = RemoteDataSourceAuthenticationType.None };
		var item = new RemoteDataSourcesConfigurationItem { Auth_Type = "basic", Auth_Flow = "clientcredentials", Auth_User = "ann", Authentication = existing };

		Assert.Same(existing, item.GenerateRemoteDataSourceAuthentication(keepExistingAuthentication: true));
		var rebuilt = item.GenerateRemoteDataSourceAuthentication(keepExistingAuthenticationIfAuthenticationTypeSet: true);
		Assert.NotSame(existing, rebuilt);
		Assert.Equal((RemoteDataSourceAuthenticationType.Basic, RemoteDataSourceAuthenticationFlow.ClientCredentials, "ann"), (rebuilt.Type, rebuilt.Flow, rebuilt.User));
		// With the type-set flag, an existing authentication whose Type is None is rebuilt, and a
		// typed one is kept. The rebuilt object is stored on the item, so the next call returns
		// it. Without flags, a new object is built on every call.
		Assert.Same(rebuilt, item.GenerateRemoteDataSourceAuthentication(keepExistingAuthenticationIfAuthenticationTypeSet: true));
		Assert.NotSame(rebuilt, item.GenerateRemoteDataSourceAuthentication());

		item.Auth_Type = "Kerberos";
		// A type name outside the enum throws ArgumentException.
		Assert.Throws<ArgumentException>(() => item.GenerateRemoteDataSourceAuthentication());
	}

	[Fact]
	public void UtilsCombinePathsAndJoinLists()
	{
		Assert.Equal("https://h/a/b", Utils.UrlPathCombine(new[] { "https://h/", "/a/", "b" }));
		Assert.Equal("1,2", Utils.ListToCommaDelimitedString(new List<int> { 1, 2 }, ","));
		Assert.Equal("", Utils.ListToCommaDelimitedString(new List<int>(), ","));
	}
}
