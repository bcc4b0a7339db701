/*
 * Pairs a MiFare Classic key type with the key's bytes.
 */
using System;
namespace RemoteClockingIntegration.NFC
{
    public struct SectorAccessKey
    {
        public MiFare.Classic.KeyType Type;
        public byte[] Key;
    }
}
