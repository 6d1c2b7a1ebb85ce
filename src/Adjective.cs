/*
 * Holds a map from integer keys to strings, with no behaviour of its own.
 */
using System.Collections.Generic;

public class Adjective
{
    public Dictionary<int, string> Values = new Dictionary<int, string>();
}
