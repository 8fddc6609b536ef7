/*
 * Holds a login and password pair, serializable so it can be saved.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class Auth
{
    public Auth(string login, string pwd)
    {
        this.login = login;
        this.pwd = pwd;
    }

    public string login;
    public string pwd;
}
