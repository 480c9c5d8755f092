/*
 * Keeps an on-device SQLite database for the app: a key/value cache with expiry, a queue of
 * pending sync operations, and local copies of many business tables. Every construction of the
 * context first reads a version file beside the database and deletes the database files when the
 * stored number differs from SchemaVersion, then lets EF Core create the schema from the model.
 * OnConfiguring points the context at the file in the app data directory, and OnModelCreating sets
 * the keys and which Ids the store generates. Callers use the cache and queue helpers, which each
 * save at once, and ClearAllDataAsync empties every table without dropping the schema.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Dalbeto.Maui.Services;
using Microsoft.Maui.Storage;

#nullable disable

namespace Dalbeto.Maui.Data
{
    /// <summary>
    /// Each instance runs the schema-version check in its constructor, so every new context repeats
    /// the version file read, the create check and the version write.
    /// </summary>
    public class LocalDbContext : DbContext
    {
        // Incrementar este número cuando se cambie el modelo de la BD local
        private const int SchemaVersion = 69;
        
        /// <summary>
        /// Both paths are fixed once per process, when the class is first used. The version file
        /// sits beside the database, not inside it, so it outlives DeleteAllDbFiles and still
        /// records the old number until it is overwritten.
        /// </summary>
        private static readonly string DbPath = System.IO.Path.Combine(FileSystem.AppDataDirectory, "dalbeto_local.db");
        private static readonly string VersionPath = System.IO.Path.Combine(FileSystem.AppDataDirectory, "dalbeto_local.version");

        /// <summary>
        /// Each set is an expression-bodied call to Set&lt;T&gt;(), so no field holds it. EF Core
        /// still takes each one into the model, because the property's type is DbSet&lt;T&gt;.
        /// </summary>
        public DbSet<CachedData> CachedData => Set<CachedData>();
        public DbSet<SyncQueueItem> SyncQueue => Set<SyncQueueItem>();
        
        public DbSet<LocalArticulo> Articulos => Set<LocalArticulo>();
        public DbSet<LocalArticuloAtributo> ArticulosAtributos => Set<LocalArticuloAtributo>();
        public DbSet<LocalArticuloDetalleAtributo> ArticulosDetalleAtributos => Set<LocalArticuloDetalleAtributo>();
        public DbSet<LocalArticuloImagen> ArticulosImagenes => Set<LocalArticuloImagen>();
        public DbSet<LocalArticuloRet> ArticulosRet => Set<LocalArticuloRet>();
        public DbSet<LocalAtributo> Atributos => Set<LocalAtributo>();
        public DbSet<LocalAtributoDetalle> AtributosDetalle => Set<LocalAtributoDetalle>();
        public DbSet<LocalBanco> Bancos => Set<LocalBanco>();
        public DbSet<LocalCliProv> CliProv => Set<LocalCliProv>();
        public DbSet<LocalCliprovRet> CliprovRet => Set<LocalCliprovRet>();
        public DbSet<LocalArticuloRetirar> ArticulosRetirar => Set<LocalArticuloRetirar>();
        public DbSet<LocalCliprovVen> CliprovVen => Set<LocalCliprovVen>();
        public DbSet<LocalCuentaBancaria> CuentasBancarias => Set<LocalCuentaBancaria>();
        public DbSet<LocalGrupoArticulo> GruposArticulos => Set<LocalGrupoArticulo>();
        public DbSet<LocalAgrupadorCaja> AgrupadoresCajas => Set<LocalAgrupadorCaja>();
        public DbSet<LocalListaPrecio> ListasPrecios => Set<LocalListaPrecio>();
        public DbSet<LocalPrecio> Precios => Set<LocalPrecio>();
        public DbSet<LocalProvincia> Provincias => Set<LocalProvincia>();
        public DbSet<LocalTipoDocumento> TiposDocumentos => Set<LocalTipoDocumento>();
        public DbSet<LocalTipoContribuyente> TiposContribuyentes => Set<LocalTipoContribuyente>();
        public DbSet<LocalMoneda> Monedas => Set<LocalMoneda>();
        public DbSet<LocalDeposito> Depositos => Set<LocalDeposito>();
        public DbSet<LocalMedioPago> MediosPagos => Set<LocalMedioPago>();
        public DbSet<LocalCotizacion> Cotizaciones => Set<LocalCotizacion>();
        public DbSet<LocalDatosComercio> DatosComercio => Set<LocalDatosComercio>();
        public DbSet<LocalMesa> Mesas => Set<LocalMesa>();
        public DbSet<LocalMesaDisponibilidad> MesasDisponibilidad => Set<LocalMesaDisponibilidad>();
        public DbSet<LocalMesaPiso> MesasPisos => Set<LocalMesaPiso>();
        public DbSet<LocalCategoriaUsuario> CategoriasUsuarios => Set<LocalCategoriaUsuario>();
        public DbSet<LocalOperador> Operadores => Set<LocalOperador>();
        public DbSet<LocalGpermiso> Gpermisos => Set<LocalGpermiso>();
        public DbSet<LocalListaPermiso> ListaPermisos => Set<LocalListaPermiso>();
        public DbSet<LocalPermiso> Permisos => Set<LocalPermiso>();
        public DbSet<LocalMarcaControlador> MarcasControladores => Set<LocalMarcaControlador>();
        public DbSet<LocalModeloControlador> ModelosControladores => Set<LocalModeloControlador>();
        public DbSet<LocalPuesto> Puestos => Set<LocalPuesto>();
        public DbSet<LocalReportePuntoVenta> ReportesPuntoVenta => Set<LocalReportePuntoVenta>();
        public DbSet<LocalRubroArticulo> RubrosArticulos => Set<LocalRubroArticulo>();
        public DbSet<LocalTarea> Tareas => Set<LocalTarea>();
        public DbSet<LocalTarjeta> Tarjetas => Set<LocalTarjeta>();
        public DbSet<LocalTipoCliprov> TiposCliprov => Set<LocalTipoCliprov>();
        public DbSet<LocalTipoMovimiento> TiposMovimientos => Set<LocalTipoMovimiento>();
        public DbSet<LocalTipoPago> TiposPagos => Set<LocalTipoPago>();
        public DbSet<LocalVendedor> Vendedores => Set<LocalVendedor>();
        public DbSet<LocalImpuesto> Impuestos => Set<LocalImpuesto>();
        public DbSet<LocalMovimiento> Movimientos => Set<LocalMovimiento>();
        public DbSet<LocalMovimientoImpuesto> MovimientosImpuestos => Set<LocalMovimientoImpuesto>();
        public DbSet<LocalRenglon> Renglones => Set<LocalRenglon>();
        public DbSet<LocalPagoMovimiento> PagosMovimientos => Set<LocalPagoMovimiento>();
        public DbSet<LocalCtaCte> CtasCtes => Set<LocalCtaCte>();
        public DbSet<LocalCaja> Cajas => Set<LocalCaja>();
        public DbSet<LocalCheque> Cheques => Set<LocalCheque>();
        public DbSet<LocalCuponTarjeta> CuponesTarjetas => Set<LocalCuponTarjeta>();
        public DbSet<LocalEstacionamiento> Estacionamientos => Set<LocalEstacionamiento>();
        public DbSet<LocalEstacionamientoTipoVehiculo> EstacionamientoTiposVehiculo => Set<LocalEstacionamientoTipoVehiculo>();
        public DbSet<LocalEstacionamientoTarifa> EstacionamientoTarifas => Set<LocalEstacionamientoTarifa>();
        public DbSet<LocalEspera> Espera => Set<LocalEspera>();
        public DbSet<LocalPagoCuenta> PagosCuenta => Set<LocalPagoCuenta>();
        public DbSet<LocalRecPag> RecPag => Set<LocalRecPag>();
        public DbSet<LocalRenglonEspera> RenglonesEspera => Set<LocalRenglonEspera>();
        public DbSet<LocalRenglonImpuesto> RenglonesImpuestos => Set<LocalRenglonImpuesto>();
        public DbSet<LocalReporteMovimiento> ReportesMovimientos => Set<LocalReporteMovimiento>();
        public DbSet<LocalReserva> Reservas => Set<LocalReserva>();
        public DbSet<LocalStock> Stock => Set<LocalStock>();
        public DbSet<LocalTransferencia> Transferencias => Set<LocalTransferencia>();
        public DbSet<LocalArticuloComponente> ArticulosComponentes => Set<LocalArticuloComponente>();
        public DbSet<LocalArticuloOferta> ArticulosOfertas => Set<LocalArticuloOferta>();
        public DbSet<LocalArticuloOfertaLista> ArticulosOfertasListas => Set<LocalArticuloOfertaLista>();
        public DbSet<LocalHojaRuta> HojasRuta => Set<LocalHojaRuta>();
        public DbSet<LocalHojaRutaParada> HojasRutaParadas => Set<LocalHojaRutaParada>();
        public DbSet<LocalHojaRutaParadaRenglon> HojasRutaParadasRenglones => Set<LocalHojaRutaParadaRenglon>();
        public DbSet<LocalHojaRutaParadaDeuda> HojasRutaParadasDeuda => Set<LocalHojaRutaParadaDeuda>();
        public DbSet<LocalRepartoMotivo> RepartoMotivos => Set<LocalRepartoMotivo>();

        /// <summary>
        /// The database is set up before the caller receives the instance, so the first query
        /// already runs against a file created for the current model, or against whatever the
        /// fallback managed to leave.
        /// </summary>
        public LocalDbContext()
        {
            EnsureDatabaseCreated();
        }

        private void EnsureDatabaseCreated()
        {
            // Set before the delete runs, so the catch block can tell whether the files were
            // already removed in this call.
            bool schemaChanged = false;
            try
            {
                // Leer versión guardada del esquema
                int savedVersion = 0;
                if (File.Exists(VersionPath))
                {
                    // A missing file leaves savedVersion at 0, and text that does not parse makes
                    // TryParse set it to 0. Both cases therefore count as a changed schema and
                    // wipe the database. A read error instead jumps to the catch with
                    // schemaChanged still false.
                    int.TryParse(File.ReadAllText(VersionPath), out savedVersion);
                }

                // Si cambió el esquema, borrar todo
                if (savedVersion != SchemaVersion)
                {
                    schemaChanged = true;
                    // The files are removed rather than migrated because EnsureCreated leaves an
                    // existing database as it is. Only a missing file gets the current model's
                    // tables.
                    DeleteAllDbFiles();
                }
                
                // Crear la base de datos si no existe
                Database.EnsureCreated();
                
                // Guardar versión actual
                File.WriteAllText(VersionPath, SchemaVersion.ToString());
            }
            catch (Exception)
            {
                // Si falla, intentar borrar y recrear
                try
                {
                    // Fallback after any failure in the normal path, including a failed read, a
                    // failed create or a failed version write. It starts from empty files only when
                    // the schema changed; otherwise the existing files are kept. If this
                    // also fails the error is swallowed, and the first query reports the real
                    // problem.
                    if (schemaChanged) DeleteAllDbFiles();
                    Database.EnsureCreated();
                    // Written only after creation succeeds. If anything before it throws, the file
                    // keeps its previous content and the next construction runs the same check
                    // again.
                    File.WriteAllText(VersionPath, SchemaVersion.ToString());
                }
                catch (Exception)
                {
                    // Silenciar errores de recreación
                }
            }
        }

        private static void DeleteAllDbFiles()
        {
            // In WAL mode SQLite keeps a write-ahead log and a shared-memory file beside the
            // database. Deleting them together with the main file keeps journal data from the old
            // database from sitting next to a newly created one.
            string[] files = { DbPath, DbPath + "-wal", DbPath + "-shm" };
            foreach (var f in files)
            {
                // Each file is tried on its own and errors are ignored, so a locked or absent file
                // does not stop the deletion of the others. If the main file survives,
                // EnsureCreated finds it present and leaves its tables unchanged.
                try { if (File.Exists(f)) File.Delete(f); } catch (Exception) { }
            }
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Only the file path is set. Microsoft.Data.Sqlite defaults apply to everything else,
            // including creating the file on first open.
            optionsBuilder.UseSqlite($"Data Source={DbPath}");
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Configurar CachedData
            modelBuilder.Entity<CachedData>(entity =>
            {
                // The key is the caller's string itself, so storing the same key again updates the
                // row in CacheDataAsync instead of adding one. The length limit lives in the EF
                // model; SQLite does not enforce declared text lengths.
                entity.HasKey(e => e.Key);
                entity.Property(e => e.Key).HasMaxLength(500);
            });

            // Configurar SyncQueueItem
            modelBuilder.Entity<SyncQueueItem>(entity =>
            {
                entity.HasKey(e => e.Id);
                // The store assigns the Id when an item is added, which gives MarkAsSyncedAsync a
                // number to find the item by.
                entity.Property(e => e.Id).ValueGeneratedOnAdd();
            });

            // Configurar entidades locales
            modelBuilder.Entity<LocalArticulo>().HasKey(e => e.Id);
            modelBuilder.Entity<LocalArticuloAtributo>().HasKey(e => e.Id);
            modelBuilder.Entity<LocalArticuloDetalleAtributo>().HasKey(e => e.Id);
            modelBuilder.Entity<LocalArticuloImagen>().HasKey(e => e.Id);
            modelBuilder.Entity<LocalArticuloRet>().HasKey(e => e.Id);
            modelBuilder.Entity<LocalAtributo>().HasKey(e => e.Id);
            modelBuilder.Entity<LocalAtributoDetalle>().HasKey(e => e.Id);
            modelBuilder.Entity<LocalBanco>().HasKey(e => e.Id);
            modelBuilder.Entity<LocalCliProv>().HasKey(e => e.Id);
            modelBuilder.Entity<LocalCliprovRet>().HasKey(e => e.Id);
            modelBuilder.Entity<LocalCliprovVen>().HasKey(e => e.Id);
            modelBuilder.Entity<LocalCuentaBancaria>().HasKey(e => e.Id);
            modelBuilder.Entity<LocalGrupoArticulo>().HasKey(e => e.Id);
            modelBuilder.Entity<LocalAgrupadorCaja>().HasKey(e => e.Id);
            modelBuilder.Entity<LocalListaPrecio>().HasKey(e => e.Id);
            modelBuilder.Entity<LocalPrecio>().HasKey(e => e.Id);
            modelBuilder.Entity<LocalProvincia>().HasKey(e => e.Id);
            modelBuilder.Entity<LocalTipoDocumento>().HasKey(e => e.Id);
            modelBuilder.Entity<LocalTipoContribuyente>().HasKey(e => e.Id);
            modelBuilder.Entity<LocalMoneda>().HasKey(e => e.Id);
            modelBuilder.Entity<LocalDeposito>().HasKey(e => e.Id);
            modelBuilder.Entity<LocalMedioPago>().HasKey(e => e.Id);
            modelBuilder.Entity<LocalCotizacion>().HasKey(e => e.Id);
            modelBuilder.Entity<LocalDatosComercio>().HasKey(e => e.Id);
            modelBuilder.Entity<LocalMesa>().HasKey(e => e.Id);
            modelBuilder.Entity<LocalMesaDisponibilidad>().HasKey(e => e.Id);
            modelBuilder.Entity<LocalMesaPiso>().HasKey(e => e.Id);
            modelBuilder.Entity<LocalCategoriaUsuario>().HasKey(e => e.Id);
            modelBuilder.Entity<LocalOperador>().HasKey(e => e.Id);
            modelBuilder.Entity<LocalGpermiso>().HasKey(e => e.Id);
            modelBuilder.Entity<LocalListaPermiso>().HasKey(e => e.Id);
            modelBuilder.Entity<LocalPermiso>().HasKey(e => e.Id);
            modelBuilder.Entity<LocalMarcaControlador>().HasKey(e => e.Id);
            modelBuilder.Entity<LocalModeloControlador>().HasKey(e => e.Id);
            modelBuilder.Entity<LocalPuesto>().HasKey(e => e.Id);
            
            modelBuilder.Entity<LocalReportePuntoVenta>(entity =>
            {
                entity.HasKey(e => e.Id);
                entity.Property(e => e.Id).ValueGeneratedOnAdd();
            });
            
            modelBuilder.Entity<LocalRubroArticulo>().HasKey(e => e.Id);
            modelBuilder.Entity<LocalTarea>().HasKey(e => e.Id);
            modelBuilder.Entity<LocalTarjeta>().HasKey(e => e.Id);
            modelBuilder.Entity<LocalTipoCliprov>().HasKey(e => e.Id);
            modelBuilder.Entity<LocalTipoMovimiento>().HasKey(e => e.Id);
            modelBuilder.Entity<LocalTipoPago>().HasKey(e => e.Id);
            modelBuilder.Entity<LocalVendedor>().HasKey(e => e.Id);
            modelBuilder.Entity<LocalImpuesto>().HasKey(e => e.Id);
            
            // From here on, each entity both keys on Id and asks for it to be generated on add, so
            // inserting a row with the default key value lets SQLite assign the number.
            modelBuilder.Entity<LocalMovimiento>(entity =>
            {
                entity.HasKey(e => e.Id);
                entity.Property(e => e.Id).ValueGeneratedOnAdd();
            });
            
            modelBuilder.Entity<LocalMovimientoImpuesto>(entity =>
            {
                entity.HasKey(e => e.Id);
                entity.Property(e => e.Id).ValueGeneratedOnAdd();
            });
            
            modelBuilder.Entity<LocalRenglon>(entity =>
            {
                entity.HasKey(e => e.Id);
                entity.Property(e => e.Id).ValueGeneratedOnAdd();
            });
            
            modelBuilder.Entity<LocalPagoMovimiento>(entity =>
            {
                entity.HasKey(e => e.Id);
                entity.Property(e => e.Id).ValueGeneratedOnAdd();
            });
            
            modelBuilder.Entity<LocalCtaCte>(entity =>
            {
                entity.HasKey(e => e.Id);
                entity.Property(e => e.Id).ValueGeneratedOnAdd();
            });
            
            modelBuilder.Entity<LocalCaja>(entity =>
            {
                entity.HasKey(e => e.Id);
                entity.Property(e => e.Id).ValueGeneratedOnAdd();
            });
            
            modelBuilder.Entity<LocalCheque>(entity =>
            {
                entity.HasKey(e => e.Id);
                entity.Property(e => e.Id).ValueGeneratedOnAdd();
            });
            
            modelBuilder.Entity<LocalCuponTarjeta>(entity =>
            {
                entity.HasKey(e => e.Id);
                entity.Property(e => e.Id).ValueGeneratedOnAdd();
            });
            
            modelBuilder.Entity<LocalEstacionamiento>(entity =>
            {
                entity.HasKey(e => e.Id);
                entity.Property(e => e.Id).ValueGeneratedOnAdd();
            });
            
            modelBuilder.Entity<LocalEstacionamientoTipoVehiculo>(entity =>
            {
                entity.HasKey(e => e.Id);
                entity.Property(e => e.Id).ValueGeneratedOnAdd();
            });
            
            modelBuilder.Entity<LocalEstacionamientoTarifa>(entity =>
            {
                entity.HasKey(e => e.Id);
                entity.Property(e => e.Id).ValueGeneratedOnAdd();
            });
            
            modelBuilder.Entity<LocalEspera>(entity =>
            {
                entity.HasKey(e => e.Id);
                entity.Property(e => e.Id).ValueGeneratedOnAdd();
            });
            
            modelBuilder.Entity<LocalPagoCuenta>(entity =>
            {
                entity.HasKey(e => e.Id);
                entity.Property(e => e.Id).ValueGeneratedOnAdd();
            });
            
            modelBuilder.Entity<LocalRecPag>(entity =>
            {
                entity.HasKey(e => e.Id);
                entity.Property(e => e.Id).ValueGeneratedOnAdd();
            });
            
            modelBuilder.Entity<LocalRenglonEspera>(entity =>
            {
                entity.HasKey(e => e.Id);
                entity.Property(e => e.Id).ValueGeneratedOnAdd();
            });
            
            modelBuilder.Entity<LocalRenglonImpuesto>(entity =>
            {
                entity.HasKey(e => e.Id);
                entity.Property(e => e.Id).ValueGeneratedOnAdd();
            });
            
            modelBuilder.Entity<LocalReporteMovimiento>(entity =>
            {
                entity.HasKey(e => e.Id);
                entity.Property(e => e.Id).ValueGeneratedOnAdd();
            });
            
            modelBuilder.Entity<LocalReserva>(entity =>
            {
                entity.HasKey(e => e.Id);
                entity.Property(e => e.Id).ValueGeneratedOnAdd();
            });
            
            modelBuilder.Entity<LocalStock>(entity =>
            {
                entity.HasKey(e => e.Id);
                entity.Property(e => e.Id).ValueGeneratedOnAdd();
            });
            
            modelBuilder.Entity<LocalArticuloRetirar>(entity =>
            {
                entity.HasKey(e => e.Id);
                entity.Property(e => e.Id).ValueGeneratedOnAdd();
            });
            
            // ArticulosComponentes, ArticulosOfertas, ArticulosOfertasListas, the HojasRuta sets
            // and RepartoMotivos get no configuration in this method, so their keys and columns
            // come from EF Core conventions alone.
            modelBuilder.Entity<LocalTransferencia>(entity =>
            {
                entity.HasKey(e => e.Id);
                entity.Property(e => e.Id).ValueGeneratedOnAdd();
            });
        }

        public async Task<string?> GetCachedDataAsync(string key)
        {
            // Looks up by exact key. A missing row and an expired row both yield null, and an
            // expired row stays in the table because nothing here removes it.
            var cached = await CachedData.FirstOrDefaultAsync(c => c.Key == key);
            
            // The comparison is strict, so an entry whose ExpiresAt equals the current instant is
            // still returned. Both sides are UTC, because CacheDataAsync sets ExpiresAt from
            // DateTime.UtcNow. Example: data cached at 10:00 UTC with the default 24 hours is
            // returned by a read at 09:59 the next day, and a read at 10:01 returns null.
            if (cached == null || cached.ExpiresAt < DateTime.UtcNow)
                return null;

            return cached.Data;
        }

        public async Task CacheDataAsync(string key, string data, TimeSpan? expiry = null)
        {
            // Works as an upsert keyed by key. An existing row is overwritten in place, which also
            // restarts its expiry, and a new key adds a row.
            var existing = await CachedData.FirstOrDefaultAsync(c => c.Key == key);

            if (existing != null)
            {
                existing.Data = data;
                existing.CachedAt = DateTime.UtcNow;
                // A null expiry means 24 hours. A zero or negative expiry makes the entry expired
                // on the next read. Example: an expiry of 30 minutes set at 12:00 UTC gives an
                // ExpiresAt of 12:30.
                existing.ExpiresAt = DateTime.UtcNow.Add(expiry ?? TimeSpan.FromHours(24));
            }
            else
            {
                await CachedData.AddAsync(new CachedData
                {
                    Key = key,
                    Data = data,
                    CachedAt = DateTime.UtcNow,
                    ExpiresAt = DateTime.UtcNow.Add(expiry ?? TimeSpan.FromHours(24))
                });
            }

            // Saves at once. SaveChangesAsync also writes any other changes tracked by this
            // context instance, not only the cache row.
            await SaveChangesAsync();
        }

        public async Task AddToSyncQueueAsync(SyncQueueItem item)
        {
            // The item is added as given. After the save, EF Core fills in its store-generated Id,
            // which the caller can later pass to MarkAsSyncedAsync.
            await SyncQueue.AddAsync(item);
            await SaveChangesAsync();
        }

        public async Task<List<SyncQueueItem>> GetPendingSyncItemsAsync()
        {
            // Returns unsynced items oldest first, so they can be replayed in the order they were
            // queued. Items with equal CreatedAt have no set order, and an empty list means
            // nothing is pending. The results stay tracked by this context, so MarkAsSyncedAsync
            // on the same instance can find them without another query.
            return await SyncQueue
                .Where(s => !s.IsSynced)
                .OrderBy(s => s.CreatedAt)
                .ToListAsync();
        }

        public async Task MarkAsSyncedAsync(long id)
        {
            // FindAsync looks in the change tracker before it queries the database. An unknown id
            // is ignored without error.
            var item = await SyncQueue.FindAsync(id);
            if (item != null)
            {
                // The row is flagged, not deleted. Synced items stay in the table and are left out
                // of GetPendingSyncItemsAsync only by IsSynced; they are removed only when
                // ClearAllDataAsync runs.
                item.IsSynced = true;
                item.SyncedAt = DateTime.UtcNow;
                await SaveChangesAsync();
            }
        }

        public async Task ClearAllDataAsync()
        {
            // Each ExecuteDeleteAsync sends its own DELETE straight to the database, without
            // SaveChanges and without touching entities already tracked here. No transaction wraps
            // these calls, so an error partway through leaves earlier tables empty and later ones
            // intact. The tables themselves and the version file remain, unlike the wipe in
            // EnsureDatabaseCreated.
            await CachedData.ExecuteDeleteAsync();
            // Pending sync items are removed too, whether or not they were ever sent.
            await SyncQueue.ExecuteDeleteAsync();
            await Articulos.ExecuteDeleteAsync();
            await ArticulosAtributos.ExecuteDeleteAsync();
            await ArticulosDetalleAtributos.ExecuteDeleteAsync();
            await ArticulosImagenes.ExecuteDeleteAsync();
            await ArticulosRet.ExecuteDeleteAsync();
            await Atributos.ExecuteDeleteAsync();
            await AtributosDetalle.ExecuteDeleteAsync();
            await Bancos.ExecuteDeleteAsync();
            await CliProv.ExecuteDeleteAsync();
            await CliprovRet.ExecuteDeleteAsync();
            await CliprovVen.ExecuteDeleteAsync();
            await CuentasBancarias.ExecuteDeleteAsync();
            await GruposArticulos.ExecuteDeleteAsync();
            await AgrupadoresCajas.ExecuteDeleteAsync();
            await ListasPrecios.ExecuteDeleteAsync();
            await Precios.ExecuteDeleteAsync();
            await Provincias.ExecuteDeleteAsync();
            await TiposDocumentos.ExecuteDeleteAsync();
            await TiposContribuyentes.ExecuteDeleteAsync();
            await Monedas.ExecuteDeleteAsync();
            await Depositos.ExecuteDeleteAsync();
            await MediosPagos.ExecuteDeleteAsync();
            await Cotizaciones.ExecuteDeleteAsync();
            await DatosComercio.ExecuteDeleteAsync();
            await Mesas.ExecuteDeleteAsync();
            await MesasDisponibilidad.ExecuteDeleteAsync();
            await MesasPisos.ExecuteDeleteAsync();
            await CategoriasUsuarios.ExecuteDeleteAsync();
            await Operadores.ExecuteDeleteAsync();
            await Permisos.ExecuteDeleteAsync();
            await MarcasControladores.ExecuteDeleteAsync();
            await ModelosControladores.ExecuteDeleteAsync();
            await Puestos.ExecuteDeleteAsync();
            await RubrosArticulos.ExecuteDeleteAsync();
            await Tareas.ExecuteDeleteAsync();
            await Tarjetas.ExecuteDeleteAsync();
            await TiposCliprov.ExecuteDeleteAsync();
            await TiposMovimientos.ExecuteDeleteAsync();
            await TiposPagos.ExecuteDeleteAsync();
            await Vendedores.ExecuteDeleteAsync();
            await Impuestos.ExecuteDeleteAsync();
            await Movimientos.ExecuteDeleteAsync();
            await MovimientosImpuestos.ExecuteDeleteAsync();
            await Renglones.ExecuteDeleteAsync();
            await PagosMovimientos.ExecuteDeleteAsync();
            await CtasCtes.ExecuteDeleteAsync();
            await Cajas.ExecuteDeleteAsync();
            await Cheques.ExecuteDeleteAsync();
            await CuponesTarjetas.ExecuteDeleteAsync();
            await Estacionamientos.ExecuteDeleteAsync();
            await EstacionamientoTiposVehiculo.ExecuteDeleteAsync();
            await EstacionamientoTarifas.ExecuteDeleteAsync();
            await Espera.ExecuteDeleteAsync();
            await PagosCuenta.ExecuteDeleteAsync();
            await RecPag.ExecuteDeleteAsync();
            await RenglonesEspera.ExecuteDeleteAsync();
            await RenglonesImpuestos.ExecuteDeleteAsync();
            await ReportesMovimientos.ExecuteDeleteAsync();
            await Reservas.ExecuteDeleteAsync();
            await Stock.ExecuteDeleteAsync();
            await Transferencias.ExecuteDeleteAsync();
            // Every set declared on this context appears in this list. A new DbSet has to be added
            // here as well to be cleared, since nothing walks the model to find the tables.
            await HojasRuta.ExecuteDeleteAsync();
            await HojasRutaParadas.ExecuteDeleteAsync();
            await HojasRutaParadasRenglones.ExecuteDeleteAsync();
            await RepartoMotivos.ExecuteDeleteAsync();
            await Gpermisos.ExecuteDeleteAsync();
            await ListaPermisos.ExecuteDeleteAsync();
            await ReportesPuntoVenta.ExecuteDeleteAsync();
            await ArticulosOfertas.ExecuteDeleteAsync();
            await ArticulosOfertasListas.ExecuteDeleteAsync();
            await ArticulosComponentes.ExecuteDeleteAsync();
            await HojasRutaParadasDeuda.ExecuteDeleteAsync();
            await ArticulosRetirar.ExecuteDeleteAsync();
        }
    }
}
