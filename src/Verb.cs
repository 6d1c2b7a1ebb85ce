/*
 * Conjugations maps integer keys to strings; the class has no behaviour.
 */
using System.Collections.Generic;

public class Verb
{
    public Dictionary<int, string> Conjugations = new Dictionary<int, string>();
}
