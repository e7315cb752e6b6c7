/*
 * Holds the Version and Has values that GetUpdate deserializes from the server's JSON.
 */
using System;

namespace InstallVs
{
    public class UpdateResponse
    {

        public string Version { get; set; }

        public string Has { get; set; }


    }
}
