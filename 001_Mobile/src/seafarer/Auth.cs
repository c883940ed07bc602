/*
 * Client for the seafarer account endpoints on the server. Each operation first checks its input
 * locally. The test login name is answered without any network call. Otherwise the code checks
 * that the server is reachable, sends a form post or a query-string GET, and turns the JSON reply
 * into a SeafarerApiResponse. Exceptions are swallowed and a null result becomes a generic
 * failure, so callers always get a response object. A successful login stores the crew id, name
 * and email in the LastSignIn SysProps row through Setting, and auto-login and GetLastLogin read
 * that row back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Data.Models;
using Data.Utils;
using Data;
using Newtonsoft.Json;
using Mobile;

namespace seafarer
{
    /// <summary>
    /// Reason holds a message, except after a successful server login, where it holds a JSON
    /// LastSignInData.
    /// </summary>
    public class SeafarerApiResponse
    {
        public bool success { get; set; }
        public string reason { get; set; }

        public SeafarerApiResponse()
        {
            this.success = false;
            this.reason = "";
        }

        public SeafarerApiResponse(bool success, string reason)
        {
            this.success = success;
            this.reason = reason;
        }
    }

    /// <summary>
    /// Stored in SysProps with CrewId in Nvalue, Name in Name and Email in Svalue.
    /// </summary>
    public class LastSignInData
    {
        public Int64 CrewId { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
	}
    public class Auth : IDisposable
    {
        private readonly SqlDbContext db;

        public Auth(SqlDbContext context)
        {
            db = context;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Returns the 64-byte SHA-512 digest of the ASCII bytes; ASCIIEncoding turns each
        /// non-ASCII character into '?' before hashing.
        /// </summary>
        private byte[] EncryptPassword(string password)
        {
            var encoding = new ASCIIEncoding();
            var buff = encoding.GetBytes(password);

            SHA512 sha512 = SHA512Managed.Create();

            byte[] hash = sha512.ComputeHash(buff);

            return hash;
        }

        /// <summary>
        /// ("Tan", "Ali") gives "Tan, Ali", while ("  ", "Ali") gives "Ali", since blank parts are
        /// skipped; two blank parts give an empty string.
        /// </summary>
        public static string FormatName(string lastName, string firstName)
        {
            List<string> lst = new List<string>();
            if (!string.IsNullOrWhiteSpace(lastName))
            {
                lst.Add(lastName);
            }
            if (!string.IsNullOrWhiteSpace(firstName))
            {
                lst.Add(firstName);
            }
            return string.Join(", ", lst);
        }

        public async Task<SeafarerApiResponse> LoginAsync(string email, string password)
        {
            SeafarerApiResponse ret = null;
            // Auto-login succeeds only if GetLastLogin finds a stored row with a numeric value;
            // otherwise ret stays null and the generic failure is returned.
            if (ConstantName.AutoLoginName == email)
            {
                var x = GetLastLogin();
                if (x != null)
                {
                    ret = new SeafarerApiResponse(success: true, reason: "");
                }
            }
            else if (ConstantName.TestLoginName == email)
            {
                // The test name is checked before the empty-password check, so it signs in with
                // any password and stores the fixed test crew id.
                this.SetLastLogin(new LastSignInData
                {
                    CrewId= ConstantName.TestLoginCrewID,
                    Name = ConstantName.TestLoginName,
                    Email = ConstantName.TestLoginName
                });
                ret = new SeafarerApiResponse(success: true, reason: ConstantName.TestLoginName);
            }
            else if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
            {
                ret = new SeafarerApiResponse(success: false, reason: "Invalid credential. Please provide valid email and password to login.");
            }
            else
            {
                if (!await Helper.IsServerOnlineAsync())
                {
                    ret = new SeafarerApiResponse(success: false, reason: "Failed to connect to server.");
                }
                else
                {
                    // If the reply can't be parsed, ret stays null; if only the inner record fails
                    // to parse, the exception is swallowed after ret is set, so the server's
                    // success is returned without a stored record.
                    try
                    {
                        // Email and password are URL-escaped into a form-encoded body, so
                        // characters such as '&' or '=' in a password don't split the fields.
                        ret = JsonConvert.DeserializeObject<SeafarerApiResponse>(await Util.PostAsync(ConstantName.ServerUrl + "/api/seafarer/login", $"email={Uri.EscapeDataString(email)}&pwd={Uri.EscapeDataString(password)}", "application/x-www-form-urlencoded"));
                        if (ret != null)
                        {
                            // On success the reason carries the sign-in record, such as
                            // {"CrewId":1234,"Name":"...","Email":"..."}, which is parsed and
                            // stored for later auto-login.
                            if (ret.success == true && !string.IsNullOrEmpty(ret.reason))
                            {
                                var x = JsonConvert.DeserializeObject<LastSignInData>(ret.reason);
                                if (x != null)
                                {
                                    this.SetLastLogin(x);
                                }
                            }
                        }
                    }
                    catch (Exception) { }
                }
            }
            // Every path that produced no response ends here, so callers never get null.
            if (ret == null)
            {
                ret = new SeafarerApiResponse(success: false, reason: "Failed to retrieve response from server.");
            }
            return ret;
        }

        /// <summary>
        /// Succeeds only when a stored LastSignIn row with a crew id exists.
        /// </summary>
        public async Task<bool> LoginAsync()
        {
            var result = await this.LoginAsync(ConstantName.AutoLoginName, null);
            return result.success;
        }

        /// <summary>
        /// Passing null deletes the LastSignIn row, which is how a seafarer sign-in is cleared, and
        /// reports true.
        /// </summary>
        public bool SetLastLogin(LastSignInData value)
        {
            bool ret = false;
            if (value != null)
            {
                // Setting.Set looks the row up by Type and Name, so a different name under
                // LastSignIn adds a new row instead of updating the old one.
                ret = Setting.Set(this.db, "LastSignIn", value.Name, value.Email, value.CrewId, null);
            }
            else
            {
                Setting.Remove(this.db, "LastSignIn", null);
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Returns null when there is no row or its numeric value is empty, which makes auto-login
        /// fail.
        /// </summary>
        public LastSignInData GetLastLogin()
        {
            LastSignInData ret = null;
			SysProps x = Setting.Get(this.db, "LastSignIn", null);
			if (x != null)
            {
                if (x.Nvalue.HasValue)
                {
                    ret = new LastSignInData
                    {
                        CrewId = x.Nvalue.Value,
                        Name = x.Name,
                        Email = x.Svalue
                    };
                }
            }
            return ret;
        }

        public async Task<SeafarerApiResponse> ResetAsync(string email)
        {
            SeafarerApiResponse ret = null;
            // The test name needs no network call and always reports success.
            if (string.IsNullOrEmpty(email))
            {
                ret = new SeafarerApiResponse(success: false, reason: "Invalid email. Please provide valid email.");
            }
            else if (email == ConstantName.TestLoginName)
            {
                ret = new SeafarerApiResponse(success: true, reason: "Reset successful.");
            }
            else
            {
                if (!await Helper.IsServerOnlineAsync())
                {
                    ret = new SeafarerApiResponse(success: false, reason: "Failed to connect to server.");
                }
                else
                {
                    try
                    {
                        // The email goes in the query string of a GET, escaped with
                        // Uri.EscapeDataString.
                        ret = JsonConvert.DeserializeObject<SeafarerApiResponse>(await Helper.GetAsync(ConstantName.ServerUrl + $"/api/seafarer/reset?email={Uri.EscapeDataString(email)}"));
                    }
                    catch (Exception) { }
                }
            }
            if (ret == null)
            {
                ret = new SeafarerApiResponse(success: false, reason: "Failed to retrieve response from server.");
            }
            return ret;
        }

        public async Task<SeafarerApiResponse> ChangePasswordAsync(string email, string oldPwd, string newPwd, string cfmPwd)
        {
            SeafarerApiResponse ret = null;
            // Whitespace-only values are rejected, and the mismatch check runs before the
            // test-name shortcut.
            if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(oldPwd) || string.IsNullOrWhiteSpace(newPwd) || string.IsNullOrWhiteSpace(cfmPwd))
            {
                ret = new SeafarerApiResponse(success: false, reason: "Invalid credential. Please provide valid email and password.");
            }
            else if (newPwd != cfmPwd)
            {
                ret = new SeafarerApiResponse(success: false, reason: "New password and confirm password must be identical.");
            }
            else if (email == ConstantName.TestLoginName)
            {
                ret = new SeafarerApiResponse(success: true, reason: "Change password successful.");
            }
            else
            {
                if (!await Helper.IsServerOnlineAsync())
                {
                    ret = new SeafarerApiResponse(success: false, reason: "Failed to connect to server.");
                }
                else
                {
                    try
                    {
                        // Only the new password is sent; cfmPwd is used only in the local match
                        // check.
                        ret = JsonConvert.DeserializeObject<SeafarerApiResponse>(await Util.PostAsync(ConstantName.ServerUrl + "/api/seafarer/change", $"email={Uri.EscapeDataString(email)}&oldPwd={Uri.EscapeDataString(oldPwd)}&newPwd={Uri.EscapeDataString(newPwd)}", "application/x-www-form-urlencoded"));
                    }
                    catch (Exception) { }
                }
            }
            if (ret == null)
            {
                ret = new SeafarerApiResponse(success: false, reason: "Failed to retrieve response from server.");
            }
            return ret;
        }

        public async Task<SeafarerApiResponse> DeregisterAsync(string email, string pwd, string cfmPwd)
        {
            SeafarerApiResponse ret = null;
            // The checks run in the same order as in ChangePasswordAsync, and only pwd is sent to
            // the server.
            if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(pwd) || string.IsNullOrWhiteSpace(cfmPwd))
            {
                ret = new SeafarerApiResponse(success: false, reason: "Invalid credential. Please provide valid email and password.");
            }
            else if (pwd != cfmPwd)
            {
                ret = new SeafarerApiResponse(success: false, reason: "Password and confirm password must be identical.");
            }
            else if (email == ConstantName.TestLoginName)
            {
                ret = new SeafarerApiResponse(success: true, reason: "Deregister successful.");
            }
            else
            {
                if (!await Helper.IsServerOnlineAsync())
                {
                    ret = new SeafarerApiResponse(success: false, reason: "Failed to connect to server.");
                }
                else
                {
                    try
                    {
                        ret = JsonConvert.DeserializeObject<SeafarerApiResponse>(await Util.PostAsync(ConstantName.ServerUrl + "/api/seafarer/deregisteruser", $"email={Uri.EscapeDataString(email)}&pwd={Uri.EscapeDataString(pwd)}", "application/x-www-form-urlencoded"));
                    }
                    catch (Exception) { }
                }
            }
            if (ret == null)
            {
                ret = new SeafarerApiResponse(success: false, reason: "Failed to retrieve response from server.");
            }
            return ret;
        }

        public async Task<SeafarerApiResponse> VerifyUserAsync(string crewId, string namePart)
        {
            SeafarerApiResponse ret = null;
            Int64 i;
            // The crew id must parse as a 64-bit integer, so "00123" passes and "12a" fails; the
            // original string, not the parsed value, is sent.
            if (!Int64.TryParse(crewId, out i))
            {
                ret = new SeafarerApiResponse(success: false, reason: "Invalid crew ID.");
            }
            else if (string.IsNullOrEmpty(namePart) || namePart.Length < 2)
            {
                ret = new SeafarerApiResponse(success: false, reason: "Please provide part of your name (at least 2 characters) for verification.");
            }
            else
            {
                if (!await Helper.IsServerOnlineAsync())
                {
                    ret = new SeafarerApiResponse(success: false, reason: "Failed to connect to server.");
                }
                else
                {
                    try
                    {
                        ret = JsonConvert.DeserializeObject<SeafarerApiResponse>(await Helper.GetAsync(ConstantName.ServerUrl + $"/api/seafarer/verifyuser?id={Uri.EscapeDataString(crewId)}&name={Uri.EscapeDataString(namePart)}"));
                    }
                    catch (Exception) { }
                }
            }
            if (ret == null)
            {
                ret = new SeafarerApiResponse(success: false, reason: "Failed to retrieve response from server.");
            }
            return ret;
        }

        public async Task<SeafarerApiResponse> SignUpUserAsync(string crewId, string email, string password)
        {
            SeafarerApiResponse ret = null;
            Int64 i;
            if (!Int64.TryParse(crewId, out i))
            {
                ret = new SeafarerApiResponse(success: false, reason: "Invalid crew ID.");
            }
            else if (string.IsNullOrEmpty(email))
            {
                ret = new SeafarerApiResponse(success: false, reason: "Please provide a valid email address.");
            }
            else if (string.IsNullOrEmpty(password) || password.Length < 6)
            {
                ret = new SeafarerApiResponse(success: false, reason: "Please provide a valid password (at least 6 characters).");
            }
            else
            {
                if (!await Helper.IsServerOnlineAsync())
                {
                    ret = new SeafarerApiResponse(success: false, reason: "Failed to connect to server.");
                }
                else
                {
                    try
                    {
                        ret = JsonConvert.DeserializeObject<SeafarerApiResponse>(await Util.PostAsync(ConstantName.ServerUrl + "/api/seafarer/signupuser", $"id={Uri.EscapeDataString(crewId)}&email={Uri.EscapeDataString(email)}&pwd={Uri.EscapeDataString(password)}", "application/x-www-form-urlencoded"));
                    }
                    catch (Exception) { }
                }
            }
            if (ret == null)
            {
                ret = new SeafarerApiResponse(success: false, reason: "Failed to retrieve response from server.");
            }
            return ret;
        }
    }
}
