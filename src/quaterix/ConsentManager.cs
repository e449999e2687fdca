/*
 * Stores one user's consent as a single JSON record in a local application data file. SaveConsent
 * writes a fresh active record over whatever was there, so the file only holds the last user who
 * consented; RevokeConsent turns IsActive off for a matching e-mail, and ClearAllConsents deletes
 * the file. HasValidConsent and GetConsentData read it back, matching e-mails case-insensitively
 * via ToLower. Every method swallows all exceptions, so read failures look like no consent and
 * write failures go unnoticed.
 */
using System;
using System.IO;
using System.Text.Json;

namespace quaterix
{
    public class ConsentManager
    {
        /// <summary>
        /// Resolves under the current user's LocalApplicationData folder, so consent is kept per
        /// Windows account; SaveConsent creates the EvleVikXMLViewer folder if missing.
        /// </summary>
        private static readonly string ConsentFilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "EvleVikXMLViewer",
            "user_consent.json"
        );

        /// <summary>
        /// Serialized with default System.Text.Json options, so the JSON property names are the C#
        /// property names.
        /// </summary>
        public class ConsentData
        {
            public string? UserEmail { get; set; }
            public DateTime ConsentDate { get; set; }
            public bool IsActive { get; set; }
            public string ConsentVersion { get; set; } = "1.0";
        }

        public static bool HasValidConsent(string userEmail)
        {
            try
            {
                if (!File.Exists(ConsentFilePath))
                    return false;

                var json = File.ReadAllText(ConsentFilePath);
                var consentData = JsonSerializer.Deserialize<ConsentData>(json);

                // True only for a matching e-mail with IsActive set; a file holding the JSON
                // literal null deserializes to null and yields false, and a null argument matches
                // only a record whose UserEmail is null.
                return consentData != null && consentData.UserEmail?.ToLower() == userEmail?.ToLower() && consentData.IsActive;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void SaveConsent(string userEmail)
        {
            try
            {
                // ConsentDate is local time and ConsentVersion is always 1.0.
                var consentData = new ConsentData
                {
                    UserEmail = userEmail,
                    ConsentDate = DateTime.Now,
                    IsActive = true,
                    ConsentVersion = "1.0"
                };

                var directory = Path.GetDirectoryName(ConsentFilePath)!;
                if (!Directory.Exists(directory))
                    Directory.CreateDirectory(directory);

                var json = JsonSerializer.Serialize(consentData, new JsonSerializerOptions { WriteIndented = true });
                File.WriteAllText(ConsentFilePath, json);
            }
            catch (Exception)
            {
                // Hata durumunda sessiz kal
            }
        }

        public static void RevokeConsent(string userEmail)
        {
            try
            {
                if (File.Exists(ConsentFilePath))
                {
                    var json = File.ReadAllText(ConsentFilePath);
                    var consentData = JsonSerializer.Deserialize<ConsentData>(json);

                    // A record for a different e-mail is left untouched, so revoking never affects
                    // another user's consent.
                    if (consentData != null && consentData.UserEmail?.ToLower() == userEmail?.ToLower())
                    {
                        consentData.IsActive = false;
                        var updatedJson = JsonSerializer.Serialize(consentData, new JsonSerializerOptions { WriteIndented = true });
                        File.WriteAllText(ConsentFilePath, updatedJson);
                    }
                }
            }
            catch (Exception)
            {
                // Hata durumunda sessiz kal
            }
        }

        public static void ClearAllConsents()
        {
            try
            {
                if (File.Exists(ConsentFilePath))
                    File.Delete(ConsentFilePath);
            }
            catch (Exception)
            {
                // Hata durumunda sessiz kal
            }
        }

        public static ConsentData? GetConsentData(string userEmail)
        {
            try
            {
                if (!File.Exists(ConsentFilePath))
                    return null;

                var json = File.ReadAllText(ConsentFilePath);
                var consentData = JsonSerializer.Deserialize<ConsentData>(json);

                return consentData?.UserEmail?.ToLower() == userEmail?.ToLower() ? consentData : null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
