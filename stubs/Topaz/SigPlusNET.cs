// Stand-in for the signature pad's .NET library (Topaz.SigPlusNET) as used without a pad: loads a
// SigString, counts its points, and gives it back encrypted with the AutoKey data (mode 2).
using System;

namespace Topaz
{
    public class SigPlusNET : IDisposable
    {
        private readonly SigInk mInk = new SigInk();

        public void ClearTablet() => mInk.Clear();
        public void SetEncryptionMode(int mode) => mInk.EncryptionMode = (short)mode;
        public void SetSigString(string sigString) => mInk.SigString = sigString;
        public string GetSigString() => mInk.SigString;
        public int NumberOfTabletPoints() => mInk.Points.Count;
        public void AutoKeyStart() => mInk.AutoKeyStart();
        public void SetAutoKeyData(string data) => mInk.AddAutoKeyData(data);
        public void AutoKeyFinish() => mInk.AutoKeyFinish();
        public void Dispose() => mInk.Clear();
    }
}
