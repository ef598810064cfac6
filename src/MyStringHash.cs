/*
 * Hashes a string with 32-bit FNV-1a; null gives 0, empty gives the offset basis.
 */
using System;

internal sealed class MyStringHash
{
    internal static uint ComputeStringHash(String s)
    {
        uint hash = 0; 

        if (s != null)
        { 
            hash =  2166136261;
            for ( int i = 0; i < s.Length; i++ ) { 
                hash = (s[i] ^ hash) * 16777619; 
            } 
        } 
        return hash;
    }
     
}
