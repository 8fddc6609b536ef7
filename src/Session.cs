/*
 * Static session state: auth, parent and player, with offline fixed to false.
 */
using System;
using UnityEngine;

[Serializable]
public static class Session
{
    public static Auth auth;
    public static Parent parent;
    public static Child player;

    public static readonly bool offline = false;
}
