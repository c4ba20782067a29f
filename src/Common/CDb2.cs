/*
 * Wraps a single DbConnection that is opened on first use, choosing the provider from the
 * connection string through CDbFuncs and using a guessed connection string when none was given.
 * GetDbConn, which is also behind the DbConn getter, reuses a held connection that has a non-empty
 * connection string and opens it if needed; otherwise it creates and opens a new one. Dispose
 * closes and disposes only a connection that GetDbConn created, and simply drops one that was
 * supplied through the DbConn setter.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;

using Alnovo.DB;

using Dbg1 = System.Diagnostics.Debug;

namespace Alnovo.Common
{
  public sealed class CDb2 : IDisposable, ISharedDb2
  {
    private string _sConnection_string;

    private DbConnection _obDb_conn = null;
    /// <summary>
    /// Set to true only when GetDbConn creates the connection itself.
    /// </summary>
    private bool _bDb_internal_init = false;

    private DbProviderFactory _factory = null;

    // ---------------------------------------------------------------------
    #region Constructor and Destructor functions

    public CDb2()
    {
    }
    
    public CDb2(string sConnection_string)
    {
      _sConnection_string = sConnection_string;
    }

    #endregion
    
  	// ---------------------------------------------------------------------
    #region Database connection functions

    /// <summary>
    /// Get the connection string used to open the db.
    /// </summary>
    public string ConnectionString
    {
      get
      {
        return _sConnection_string;
      }
    }

    /// <summary>
    /// returns a DbConnection object, knows the currect connection string
    /// this function open the dataase only if it is not open yet.
    /// </summary>
    public DbConnection GetDbConn()
    {
      // A held connection with a non-empty string is kept and its string replaces the stored one,
      // so ConnectionString shows what is actually open; a connection with an empty string is
      // disposed and rebuilt below.
      if (_obDb_conn != null)
      {
        if (_obDb_conn.ConnectionString != string.Empty)
        {
          if (_obDb_conn.State != ConnectionState.Open) _obDb_conn.Open();
          _sConnection_string = _obDb_conn.ConnectionString;
          UpdateDbSettings();
          return _obDb_conn;
        }
        _obDb_conn.Dispose();
        _obDb_conn = null;
      }

			if (CFuncs.IsEmpty(_sConnection_string))
			{
        _sConnection_string = CDbFuncs.GetConnStr_BestGuess();
			}

      // The factory is kept for GetDbProviderFactory, which returns null until a connection has
      // been created on this path.
      _factory = CDbFuncs.GetDbProviderFactory(_sConnection_string);
      DbConnection db_conn = _factory.CreateConnection();
      CDbSchema.ValidateConnectionString(db_conn, _sConnection_string);
      UpdateDbSettings();

      _obDb_conn = db_conn;
      
      _bDb_internal_init = true;
      if (_obDb_conn.State != ConnectionState.Open) _obDb_conn.Open();
      return _obDb_conn;
    }

    public DbConnection DbConn
    {
      get
      {
        return GetDbConn();
      }
      set
      {
        // Replaces the field without closing or disposing the previous connection and without
        // changing _bDb_internal_init.
        _obDb_conn = value;
      }
    }

    public void UpdateDbSettings()
    {
      // A Jet OLE DB connection string switches the shared CDbFuncs.DatePrefix to "#"; it is never
      // set back here, so the change also applies to other code that uses CDbFuncs.
      if (CDbFuncs.IsJetOleDb(this.ConnectionString) &&
          CDbFuncs.DatePrefix != "#")
      {
        CDbFuncs.DatePrefix = "#";
      }
    }
    #endregion

    // ---------------------------------------------------------------------
    #region Data provider methods
    
    public DbProviderFactory GetDbProviderFactory() { return _factory; }
    #endregion

    //---------------------------------------------------------------------

    #region Application related functions

    /// <summary>
    /// Check for db connection is established.
    /// </summary>
    public bool IsConnected()
    {
        if (_obDb_conn != null && _obDb_conn.State == ConnectionState.Open) {
            return true;
        } else {
            return false;
        }
    }

    #endregion
 
    //------------------------------------------------------------------

    #region Users data access

    /// <summary>
    /// Dispose object resources.
		/// </summary>
    public void Dispose()
    {
      if (_obDb_conn != null)
      {
        if (_bDb_internal_init)
        {
          // Only close connection which we have initialized
          if (_obDb_conn.State != ConnectionState.Closed)
            _obDb_conn.Close();
          _obDb_conn.Dispose();
        }
        // The reference is dropped in either case, so a later GetDbConn call builds a new
        // connection.
        _obDb_conn = null;
      }
    }
    #endregion

    //------------------------------------------------------------------
  }
}
