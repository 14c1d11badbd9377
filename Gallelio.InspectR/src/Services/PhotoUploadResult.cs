/*
 * Tallies one photo upload run: whether it completed, total and successful photo counts, and
 * exceptions collected along the way.
 */
using System;
using System.Collections.Generic;

namespace Gallelio.InspectR.Services
{
    public class PhotoUploadResult
    {
        public bool Completed { get; set; }

        public int TotalPhotos { get; set; }

        public int SuccessfulPhotos { get; set; }

        public IList<Exception> Exceptions { get; } = new List<Exception>();
    }
}
