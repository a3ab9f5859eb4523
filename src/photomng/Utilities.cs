/*
 * Builds random names as prefix, underscore and ten random digits, plus an optional extension:
 * "img" with "jpg" gives something like img_4820193756.jpg; folder names get no dot.
 */
using System;

namespace Zalvozo.MusicPlayer.PhotoManager {
    class Utilities {
        private static Random r = new Random();

        public static string GenerateFoldername(string prefix) {
            return GenerateFilename(prefix, "");
        }
        public static string GenerateFilename(string prefix, string extension) {
            string fname = "";
            for (int i = 0; i < 10; i++)
                fname += r.Next(0, 10);

            return prefix + "_" + fname + (extension != "" ? "." + extension : "");

        }
    }
}
