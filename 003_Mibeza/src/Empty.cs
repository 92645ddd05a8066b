/*
 * Has no members; the nodes use it as the value type of their flow-only ports.
 */
using System;

[Serializable]
public class Empty { }
