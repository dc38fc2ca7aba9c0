/*
 * Signs in with the email and password given on the command line, through an HttpClient backed by
 * the in-memory SignInService. It prints the id token's decoded parts and claim checks, then
 * refreshes twice: once by PnFirebase's own request and once through a callback.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using PnFirebaseAuthLib;
using PnFirebaseAuthLib.Tools;
using Stubs;

// Signs in to the stand-in sign-in service of stubs/, which holds the two accounts below.
const string key = "example-key";
var service = new SignInService(key);
service.AddAccount("verified@example.com", "secret1", true, "uuid-0001");
service.AddAccount("unverified@example.com", "secret2", false, null);
var client = new HttpClient(service);
var firebase = new PnFirebase(key, client);

// Exit codes are 2 for wrong usage, 1 for a failed sign-in and 0 for success.
if (args.Length != 2)
{
    Console.WriteLine("usage: dotnet run --project example -- EMAIL PASSWORD");
    return 2;
}
try
{
    await firebase.LoginWithPassword(args[0], args[1], CancellationToken.None);
}
catch (Exception e)
{
    Console.WriteLine(e.Message);
    return 1;
}

string idToken = firebase.GetIdToken();
Console.WriteLine("header: " + SimpleJWTDecoder.getRawHeader(idToken));
Console.WriteLine("payload: " + SimpleJWTDecoder.getRawPayload(idToken));
Console.WriteLine("email verified: " + firebase.CheckEmailVerification());
Console.WriteLine("pn_uuid exists: " + firebase.CheckPnUuidExist());
// True only if exp lies more than 60 s ahead; stub tokens last 3600 s, so a fresh one passes.
Console.WriteLine("valid for 60 s more: " + SimpleJWTChecker.validToken(SimpleJWTDecoder.getPayload(idToken), 60));

string before = firebase.GetRefreshToken();
await firebase.RefreshToken(CancellationToken.None);
Console.WriteLine("refresh token changed: " + (firebase.GetRefreshToken() != before));

before = firebase.GetRefreshToken();
// The callback receives the URL and JSON body that PnFirebase built and returns the reply text;
// EnsureSuccessStatusCode turns a failed refresh into an exception instead of text.
await firebase.RefreshToken(before, CancellationToken.None, async (url, body) =>
{
    var response = await client.PostAsync(url, new StringContent(body, Encoding.UTF8, "application/json"));
    return await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();
});
Console.WriteLine("refresh token changed through the callback: " + (firebase.GetRefreshToken() != before));
return 0;
