/*
 * Logging contract; LoggerFactory.Nuevo returns the file-appending implementation.
 */
namespace Mesites {
    public interface ILog {
        void Info(string origen, string mensaje);
    }
}
