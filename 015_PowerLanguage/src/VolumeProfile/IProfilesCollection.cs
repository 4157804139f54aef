/*
 * Profile collections offer lookup by bar, a Visible flag and an EChanged event that carries a
 * _full flag. A separate service raises ENeedSync and offers Syncronize.
 */
using System;
using System.Collections.Generic;

namespace PowerLanguage.VolumeProfile {
    public delegate void TProfilesChanged(Boolean _full);

    public interface IProfilesCollection : IDisposable
    {
        ICollection<IProfile> Items { get; }
        IProfile ItemForBar(int bar);

        Boolean Visible { get; }
        event TProfilesChanged EChanged;
    }

    public interface IProfilesCollectionService
    {
        void Syncronize();
        event EventHandler ENeedSync;
    }
}
