/*
 * Configuration pairing a WriterSuite with an ArtistSuite. Both are readonly and assigned only in
 * the constructor.
 */
namespace Telmetra.Thronedream.Core.Operations {
    public class GenerationConfig {

        public readonly WriterSuite WriterSuite;
        public readonly ArtistSuite ArtistSuite;

        public GenerationConfig(WriterSuite writerSuite, ArtistSuite artistSuite) {
            WriterSuite = writerSuite;
            ArtistSuite = artistSuite;
        }

    }
}
