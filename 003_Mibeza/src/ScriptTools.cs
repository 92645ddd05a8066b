/*
 * Declares ScriptTools, a plain class with no fields or methods.
 */
using Mibeza;
using System;
using System.Security.Cryptography;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using EventType = UnityEngine.EventType;
using Object = UnityEngine.Object;

public class ScriptTools { }
