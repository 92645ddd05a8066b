/*
 * Declares a plain class with no fields or methods.
 */
using Mibeza;
using UnityEngine;

public class HierarchyHelper
{}
