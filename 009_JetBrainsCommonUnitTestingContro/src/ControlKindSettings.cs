/*
 * Holds an immutable pair of a profiler control kind and an optional remote endpoint, with value
 * equality over both. The three presets map Api to Thread, ApiFirst to Process and Manual to None.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Profiler.Configuration.Options;

namespace JetBrains.Common.UnitTesting.ControlKindProviders
{
    public class ControlKindSettings
    {
        public static readonly ControlKindSettings Api = new ControlKindSettings(ControlKind.Thread);
        public static readonly ControlKindSettings ApiFirst = new ControlKindSettings(ControlKind.Process);
        public static readonly ControlKindSettings Manual = new ControlKindSettings(ControlKind.None);

        public ControlKindSettings(ControlKind controlKind, [CanBeNull] string remoteEndPoint = null)
        {
            ControlKind = controlKind;
            RemoteEndPoint = remoteEndPoint;

            // OtherProcess needs an endpoint to reach, so a null or empty one throws and no such
            // instance is returned.
            if (controlKind == ControlKind.OtherProcess && string.IsNullOrEmpty(remoteEndPoint))
            {
                throw new ArgumentException("Argument string can't be empty with " + controlKind);
            }
        }

        public ControlKind ControlKind { get; private set; }
        public string RemoteEndPoint { get; private set; }

        private bool Equals(ControlKindSettings other)
        {
            return ControlKind == other.ControlKind && string.Equals(RemoteEndPoint, other.RemoteEndPoint);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Types must match exactly, so a subclass instance never equals a base instance.
            if (obj.GetType() != GetType()) return false;
            return Equals((ControlKindSettings) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets the multiply wrap on overflow. A null endpoint contributes 0,
                // which fits Equals treating two null endpoints as equal.
                return ((int) ControlKind * 397) ^ (RemoteEndPoint != null ? RemoteEndPoint.GetHashCode() : 0);
            }
        }
    }
}
