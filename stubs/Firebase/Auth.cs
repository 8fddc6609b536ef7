// Stand-in for Firebase Authentication (Firebase.Auth) - a sign-in service, plain stand-in: an in-memory table of
// e-mail/password users. It refuses a malformed or already used e-mail, a password shorter than 6 characters, an
// unknown e-mail or a wrong password with faulted tasks whose messages read like Firebase's. A password reset mail
// is recorded and logged as "Password reset mail sent to <email>".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase.Auth
{
    public sealed class FirebaseAuth
    {
        internal const string NoUser = "There is no user record corresponding to this identifier. The user may have been deleted.";
        internal const string WrongPassword = "The password is invalid or the user does not have a password.";

        private static readonly FirebaseAuth instance = new FirebaseAuth();
        private static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        private readonly List<FirebaseUser> users = new List<FirebaseUser>();
        /// <summary>The addresses a password reset mail was sent to, in order.</summary>
        internal readonly List<string> resetMails = new List<string>();

        private FirebaseAuth() { }

        public static FirebaseAuth DefaultInstance => instance;

        public FirebaseUser CurrentUser { get; internal set; }

        /// <summary>
        /// Every task returned by this stub is already complete when the method returns. The SDK's
        /// tasks complete later, after a server call, so continuations here run at once.
        /// </summary>
        public Task<FirebaseUser> CreateUserWithEmailAndPasswordAsync(string email, string password)
        {
            lock (users)
            {
                if (!EmailPattern.IsMatch(email ?? "")) return Fail<FirebaseUser>("The email address is badly formatted.");
                if (password == null || password.Length < 6)
                    return Fail<FirebaseUser>("The given password is invalid. [ Password should be at least 6 characters ]");
                if (Find(email) != null) return Fail<FirebaseUser>("The email address is already in use by another account.");
                var user = new FirebaseUser(this, NewUserId(), email, password);
                users.Add(user);
                CurrentUser = user;
                return Task.FromResult(user);
            }
        }

        public Task<FirebaseUser> SignInWithEmailAndPasswordAsync(string email, string password)
        {
            lock (users)
            {
                if (!EmailPattern.IsMatch(email ?? "")) return Fail<FirebaseUser>("The email address is badly formatted.");
                FirebaseUser user = Find(email);
                if (user == null) return Fail<FirebaseUser>(NoUser);
                if (user.password != password) return Fail<FirebaseUser>(WrongPassword);
                CurrentUser = user;
                return Task.FromResult(user);
            }
        }

        public Task SendPasswordResetEmailAsync(string email)
        {
            lock (users)
            {
                if (!EmailPattern.IsMatch(email ?? "")) return Fail<bool>("The email address is badly formatted.");
                FirebaseUser user = Find(email);
                if (user == null) return Fail<bool>(NoUser);
                resetMails.Add(user.Email);
            }
            Debug.Log("Password reset mail sent to " + email);
            return Task.CompletedTask;
        }

        internal FirebaseUser Find(string email)
        {
            lock (users) return users.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));
        }

        internal bool Remove(FirebaseUser user)
        {
            lock (users)
            {
                if (!users.Remove(user)) return false;
                if (CurrentUser == user) CurrentUser = null;
                return true;
            }
        }

        /// <summary>
        /// Failures here carry a plain Exception that has only a message. The SDK faults with a
        /// FirebaseException whose ErrorCode gives the AuthError, and this stub sets no such code.
        /// </summary>
        internal static Task<T> Fail<T>(string message) => Task.FromException<T>(new Exception(message));

        private static string NewUserId()
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            return new string(Enumerable.Range(0, 28).Select(_ => chars[System.Random.Shared.Next(chars.Length)]).ToArray());
        }

        internal static void ResetForTests()
        {
            lock (instance.users)
            {
                instance.users.Clear();
                instance.resetMails.Clear();
                instance.CurrentUser = null;
            }
        }
    }

    public sealed class FirebaseUser
    {
        private readonly FirebaseAuth auth;
        internal readonly string password;

        internal FirebaseUser(FirebaseAuth auth, string userId, string email, string password)
        {
            this.auth = auth;
            UserId = userId;
            Email = email;
            this.password = password;
        }

        public string UserId { get; }

        public string Email { get; }

        /// <summary>E-mail accounts have no display name until one is set: empty.</summary>
        public string DisplayName => "";

        public Task DeleteAsync() => auth.Remove(this) ? Task.CompletedTask : FirebaseAuth.Fail<bool>(FirebaseAuth.NoUser);

        public Task ReauthenticateAsync(Credential credential)
        {
            if (auth.Find(Email) != this) return FirebaseAuth.Fail<bool>(FirebaseAuth.NoUser);
            if (!string.Equals(credential?.email, Email, StringComparison.OrdinalIgnoreCase))
                return FirebaseAuth.Fail<bool>("The supplied credentials do not correspond to the previously signed in user.");
            if (credential.password != password) return FirebaseAuth.Fail<bool>(FirebaseAuth.WrongPassword);
            return Task.CompletedTask;
        }
    }

    public sealed class Credential
    {
        internal readonly string email;
        internal readonly string password;

        internal Credential(string email, string password)
        {
            this.email = email;
            this.password = password;
        }
    }

    public static class EmailAuthProvider
    {
        public static Credential GetCredential(string email, string password) => new Credential(email, password);
    }
}
