/*
 * Holds the saved registration state, read and written through KeyStorage at one fixed location.
 * Load returns the stored instance or a new default, Save fills unset dates and null strings
 * before it writes, and IsRegistered depends only on the key's checksum.
 */
namespace Chrome.Registration {
    using System;

    using Chrome;
    using Chrome.Configuration;
    using Rennonor.LicenseKeys;

    public class RegistrationKey {
        private const string keyPassword = "KEY_STORAGE_PASSWORD";
        private const string keyLocation = "k";

        private KeyStorage keyStorage;

        public DateTime Date = DateTime.MinValue;
        public DateTime EvalStart = DateTime.MinValue;
        public string EmailAddress = "";
        public string Key = "";
        public string AlreadyReferred = "";

        public RegistrationKey() {
            keyStorage = new KeyStorage(keyPassword);
        }

        public static RegistrationKey Load() {
            KeyStorage storage = new KeyStorage(keyPassword);
            RegistrationKey key = (RegistrationKey) storage.Read(keyLocation, typeof(RegistrationKey));

            // When nothing is stored, the result is an unregistered default with empty strings and
            // unset dates.
            if (key == null) {
                key = new RegistrationKey();
            }
            
            return key;
        }

        public void Save() {
            // DateTime.MinValue marks an unset date. Date is stamped on the first save with a
            // valid key, and EvalStart on the first save of any kind.
            if (IsRegistered && Date == DateTime.MinValue) {
                Date = DateTime.Now;
            }

            if (EvalStart == DateTime.MinValue) {
                EvalStart = DateTime.Now;
            }

            if (EmailAddress == null) {
                EmailAddress = "";
            }

            if (Key == null) {
                Key = "";
            }

            keyStorage.Write(keyLocation, this);
        }

        public void StartEval(bool restartEval) {
            // With false, only an evaluation that has never started is started; true restarts it
            // from now.
            if (restartEval || EvalStart == DateTime.MinValue) {
                EvalStart = DateTime.Now;
                Save();
            }
        } 

        public bool IsRegistered {
            get {
                if (Key != null) {
                    return LicenseKey.VerifyCheckSum(Key);
                } else {
                    return false;
                }
            }
        }
    }
}
