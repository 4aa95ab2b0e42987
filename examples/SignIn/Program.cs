using System;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Autofac;
using Sonic.Authentication;

namespace SignIn
{
    /// <summary>
    /// The launcher's part: resolves the sign-in provider from the container and signs in, reads the
    /// profile and the client-scoped token; with the argument "sign-out" it then signs out.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            RunAsync(args).GetAwaiter().GetResult();
        }

        private static async Task RunAsync(string[] args)
        {
            var provider = AmazonAuthContainer.Instance.Resolve<IAmazonAuthProvider>();
            Console.WriteLine("Sign-in portal: " + AmazonAuthContainer.Instance.Resolve<IAuthPortalUrl>().FullUrl);

            using (provider.ShowingAuthPortal().Subscribe(e => Console.WriteLine("Opening the sign-in portal")))
            {
                var token = await provider.GetAccessTokenAsync();
                var profile = await provider.GetUserProfileAsync(token.Value);
                Console.WriteLine("Signed in as {0} <{1}>, user id {2}", profile.Name, profile.Email, profile.UserId);

                var scopedToken = await provider.GetSonicATZToken();
                Console.WriteLine("Client-scoped token expires in {0} s", scopedToken.expires_in);

                if (args.Length > 0 && args[0] == "sign-out")
                {
                    Console.WriteLine("Signed out: " + await provider.SignOutAsync());
                }
            }
        }
    }
}
