// Stand-in del servidor de aplicaciones Kactus: implementa IKSoProbaWCF para una sesión. Cada respuesta sale
// de lo que llega, de la sesión y de la base SQLite que comparten todas las sesiones.
// Un proveedor es una tabla; el SQL toma sus valores como @p1, @p2, ...
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KSoProbaBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KSoProbaWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class Servicio : IKSoProbaWCF
    {
        public static SqliteConnection Conexion;

        string usuario;
        string programa;
        object empresa;

        /// <summary>
        /// Falla mientras la sesión no haya pasado ProgramLogin
        /// </summary>
        void VerificaLogin()
        {
            if (usuario == null) throw new FaultException("Se requiere ProgramLogin antes de esta llamada");
        }

        /// <summary>
        /// Ejecuta sql con sus valores: las filas (cada una object[]) si las devuelve, si no {filas cambiadas}.
        /// Un error de SQLite llega al cliente como fallo con su texto (ver Fallas en Program.cs)
        /// </summary>
        static object[] Ejecutar(string sql, object[] valores)
        {
            lock (Conexion)
            using (SqliteCommand comando = Conexion.CreateCommand())
            {
                comando.CommandText = sql;
                for (int i = 0; i < valores.Length; i++) comando.Parameters.AddWithValue("@p" + (i + 1), valores[i]);

                using (SqliteDataReader lector = comando.ExecuteReader())
                {
                    if (lector.FieldCount == 0) return new object[] { lector.RecordsAffected };

                    List<object> filas = new List<object>();
                    while (lector.Read())
                    {
                        object[] fila = new object[lector.FieldCount];
                        for (int i = 0; i < fila.Length; i++) fila[i] = lector.IsDBNull(i) ? null : lector.GetValue(i);
                        filas.Add(fila);
                    }
                    return filas.ToArray();
                }
            }
        }

        /// <summary>
        /// El primer valor de cada fila
        /// </summary>
        static object[] PrimeraColumna(object[] filas)
        {
            return filas.Select(fila => ((object[])fila)[0]).ToArray();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string usuarioIN = pDataIN.Length > 1 ? pDataIN[0] as string : null;
            string programaIN = pDataIN.Length > 1 ? pDataIN[1] as string : null;
            pDataOUT = null;
            pStError = null;

            if (string.IsNullOrEmpty(usuarioIN) || string.IsNullOrEmpty(programaIN))
            {
                pStError = "Usuario o programa inválido";
                return 1;
            }
            usuario = usuarioIN;
            programa = programaIN;
            pDataOUT = new object[] { usuario, programa };
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            VerificaLogin();
            empresa = pDataIN[0];
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            VerificaLogin();
            if (programa == pStCodProg) programa = null;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            VerificaLogin();
            pDataOUT = new object[] { usuario, programa, empresa }.Concat(pDataIN).ToArray();
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            VerificaLogin();
            return DateTime.Now;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            VerificaLogin();
            return pDataIN.Length;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            VerificaLogin();
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe " + pStParams + " " + pStTipUsua + " " + pStCodUsua)).ToArray();
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            VerificaLogin();
            pDataOUT = null;
            pStError = null;
            try
            {
                pDataOUT = Ejecutar((string)pDataIN[0], pDataIN.Skip(1).ToArray());
                return 0;
            }
            catch (SqliteException e)
            {
                pStError = e.Message;
                return 1;
            }
        }

        //----- Metodos Appserver
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            VerificaLogin();
            object[] filas = Ejecutar(string.IsNullOrEmpty(CommandText) ? "SELECT * FROM " + ProviderName : CommandText, Params);
            if (Count != -1 && filas.Length > Count) Array.Resize(ref filas, Count);
            RecsOut = filas.Length;
            return filas;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            VerificaLogin();
            Ejecutar(CommandText, Params as object[] ?? new object[] { Params });
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            VerificaLogin();
            string primerError = null;
            ErrorCount = 0;
            foreach (object[] fila in (object[])Delta)
            {
                try
                {
                    Ejecutar("INSERT INTO " + ProviderName + " VALUES (" + string.Join(", ", fila.Select((v, i) => "@p" + (i + 1))) + ")", fila);
                }
                catch (SqliteException e)
                {
                    ErrorCount++;
                    if (primerError == null) primerError = e.Message;
                    if (MaxErrors != -1 && ErrorCount > MaxErrors) break;
                }
            }
            return primerError;
        }

        public object AS_GetProviderNames()
        {
            VerificaLogin();
            return string.Join(",", PrimeraColumna(Ejecutar("SELECT name FROM sqlite_master WHERE type = 'table'", new object[0])));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            VerificaLogin();
            return PrimeraColumna(Ejecutar("SELECT name FROM pragma_table_info(@p1)", new object[] { ProviderName }));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            object[] columnas = (object[])AS_GetParams(ProviderName, ref OwnerData);
            object[] filas = Ejecutar("SELECT * FROM " + ProviderName + " WHERE " + columnas[0] + " = @p1", new object[] { Row });
            return filas.FirstOrDefault();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            VerificaLogin();
            object[] filas = Ejecutar((string)Data[0], Data.Skip(1).ToArray());
            return filas.Length > 0 && filas[0] is object[] fila ? fila[0] : null;
        }
    }
}
