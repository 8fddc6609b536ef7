/*
 * Shared static Firebase handles; the class declares no initializer, so they stay null until
 * assigned.
 */
using Firebase;
using Firebase.Auth;
using Firebase.Firestore;
using Firebase.Storage;
using UnityEngine;

namespace CalleRo.Firebase
{
    public static class FirebaseSetup
    {
        public static FirebaseAuth auth;
        public static FirebaseFirestore db;
        public static FirebaseStorage storage;

    }
}
