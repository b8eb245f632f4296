/*
 * Checks both sides of an IAM credential. ApplySession turns a Service Layer session into a bearer
 * Authorization header plus an x-b1-companyID header. Store combines a refresh token and a company
 * id into a value whose shape IsStored recognises, and TryRead gets them back through a
 * caller-supplied decoder. String reversal is its own inverse, so it serves as both the encoder
 * and the decoder.
 */
using System.Net.Http.Headers;
using System.Security.Cryptography;
using BeasBusiness.Others.Auth;
using BeasBusiness.Others.Shared.Sap;

namespace Enterprise.Tests.Outbound;

public class SapB1IamCredentialTests
{
    [Fact]
    public void An_iam_session_rides_the_service_layer_as_a_bearer_with_its_company_and_its_stored_refresh_token_reads_back()
    {
        var headers = new HttpRequestMessage().Headers;
        SapServiceLayerClient.ApplySession(headers, SapB1IamCredential.ServiceLayerSession("7", "ey.access.token"));
        Assert.Equal(new AuthenticationHeaderValue("Bearer", "ey.access.token"), headers.Authorization);
        Assert.Equal("7", headers.GetValues("x-b1-companyID").Single());

        // Reversing twice returns the input, so Reverse passes for both encrypt and decrypt.
        static string Reverse(string s) => new(s.Reverse().ToArray());
        var stored = SapB1IamCredential.Store("refresh-1", "7", Reverse);
        Assert.True(SapB1IamCredential.IsStored(stored));
        Assert.True(SapB1IamCredential.TryRead(stored, Reverse, out var refresh, out var company));
        Assert.Equal(("refresh-1", "7"), (refresh, company));
        // An undecryptable or foreign value is no IAM credential: the session falls back to a password login.
        Assert.False(SapB1IamCredential.TryRead(stored, _ => throw new CryptographicException(), out _, out _));
        // IsStored takes no decoder, so it tells the formats apart without decrypting; a plain
        // encrypted password string is not taken for an IAM credential.
        Assert.False(SapB1IamCredential.IsStored("encrypted-sap-password"));
    }
}
