/*
 * Checks a dealer's license against a remote licensing API and reports whether it is current. The
 * constructor configures one shared HttpClient with the account URL, chosen by Configs.Mode, plus
 * JSON Accept and Authorization headers. ValidateLicenseAPIAsync then awaits ValidateLicense,
 * which issues a GET, deserializes the body into LicenseService and compares its expiry with the
 * local clock. Failures are logged through JumpTrack.Core.Log and yield false.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.IO;
using System.Threading.Tasks;
using System.Reflection;
using JumpTrack.Core;
using JumpTrack.Core.Models;
using Newtonsoft.Json;
namespace TelveNo
{
    public   class CheckLicense
    {

        internal const string Version = "1.1.0";
        static HttpClient _DGClient = new HttpClient();
        /// <summary>
        /// Guards the one-time setup of the shared static client, so later instances keep the base
        /// address and headers, including the dealer number, set by the first.
        /// </summary>
        static bool _initDGClient = false;
        static string _AuthHeader = "Basic YOUR_BASIC_AUTH_CREDENTIALS";
        
        static string applicationPath;
        public CheckLicense(string DealerNumber)
        {
            

            if (!_initDGClient)
            {
               
                _DGClient.BaseAddress = new Uri("https://licensing.example/apis/v1/licenses/jumptrack/providers/eci_jumptrack/accounts/"+DealerNumber);
                
                // Beta mode replaces the production address that was just assigned.
                if (Configs.Mode == "Beta")
                {
                    _DGClient.BaseAddress = new Uri("https://licensing-beta.example/apis/v1/licenses/jumptrack/providers/eci_jumptrack/accounts/" + DealerNumber);
                }
                _DGClient.DefaultRequestHeaders.Accept.Clear();
                _DGClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                _DGClient.DefaultRequestHeaders.Add("Authorization", _AuthHeader);
                _initDGClient = true;
            }
            applicationPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);


        }


        public async Task<bool> ValidateLicenseAPIAsync()
        {
            return await ValidateLicense();
        }




        /// <summary>
        /// Returns true only for a success status whose license expires at or after the current
        /// local time; empty bodies, error statuses and exceptions all return false.
        /// </summary>
        async  Task<bool> ValidateLicense()
        {
            
            bool valid = false;
            LicenseService l = new LicenseService();

            try
            {
              
                // An empty relative URI requests the base address itself, which ends with the
                // dealer number.
                HttpResponseMessage response = await _DGClient.GetAsync("");
                string output = response.Content.ReadAsStringAsync().Result;

                if (output == null || string.IsNullOrWhiteSpace(output))
                {
                    JumpTrack.Core.Log.Error("Check License", "CheckLicense.cs", "ValidateLicense", "Could Not Find License: " + _DGClient.BaseAddress?.ToString(), 0);
                    return false;

                }
                JsonConvert.DeserializeObject(output).ToString();

                if (response.IsSuccessStatusCode)
                {
                    l = JsonConvert.DeserializeObject<LicenseService>(output);
                    if (l.license.expires >= DateTime.Now)
                    {
                        valid = true;
                    }
                }
                else
                {

                   // An error status is expected to carry a JSON body with a message field, and
                   // that message is what gets logged.
                   APIErrorMessage erroMessage = new APIErrorMessage();
                    erroMessage = JsonConvert.DeserializeObject<APIErrorMessage>(output);

                    JumpTrack.Core.Log.Error("Check License", "CheckLicense.cs", "ValidateLicense", erroMessage.message, 0);

                }

            }
            catch (Exception ex)
            {

                JumpTrack.Core.Log.Error("Check License", "CheckLicense.cs", "ValidateLicense", Convert.ToString(ex), 0);
            }
           

            return valid;
        }

    }


   
  
}
