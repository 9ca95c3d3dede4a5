using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

/// <summary>
/// Keeps a 60-entry sliding history of bytes per second for the tunnel adapter. The newest sample
/// is at index 59 and the oldest at 0.
/// </summary>
public static class NetworkStats
{
    // Taille du buffer pour les graphiques (60 secondes d'historique)
    private const int BufferSize = 60;

   
    private static long[] sendBytesBuffer = null!;
    private static long[] recvBytesBuffer = null!;

    // Cache de l'interface trouvée
    private static NetworkInterface targetInterface = null!;

    // Dernières valeurs brutes pour calcul du delta
    private static long lastSentBytes = 0;
    private static long lastRecvBytes = 0;
    private static DateTime lastUpdateTime = DateTime.MinValue;

   
    private static bool _isInitialized = false;

    /// <summary>
    /// Propriété pour accès aux données
    /// </summary>
    public static long[] SendBytesPerSec
    {
        // Returns the live buffer, not a copy, so readers see later shifts in place.
        get { return sendBytesBuffer ?? new long[BufferSize]; }
    }

    public static long[] ReceiveBytesPerSec
    {
        get { return recvBytesBuffer ?? new long[BufferSize]; }
    }

static NetworkStats()
    {
       
        InitializeBuffers();

    }

    private static void InitializeBuffers()
    {
        try
        {
            if (sendBytesBuffer == null) sendBytesBuffer = new long[BufferSize];
            if (recvBytesBuffer == null) recvBytesBuffer = new long[BufferSize];
            _isInitialized = true;
        }
        catch (Exception ex)
        {
            // Log ou Console pour débugger si besoin
            Console.WriteLine($"[NetworkStats] Critical Init Error: {ex.Message}");
        }
    }

    private static bool TryFindInterface()
    {
        // The adapter is cached once found and never searched again, even if it later goes away.
        if (targetInterface != null)  
            return true; 

        try
        {
            // Windows matches "tap" or "remote network" in the name or description,
            // case-insensitively. Other systems match a name prefix of "rnc", case-sensitively.
            bool isWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            targetInterface = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(ni =>
            {
                var name = ni.Name.ToLower();
                var desc = ni.Description.ToLower();

                if (isWindows)
                {
                    // Windows : TAP / Remote Network généralement
                    return name.Contains("tap") || name.Contains("remote network") ||
                           desc.Contains("tap") || desc.Contains("remote network");
                }
                else
                {
                    // Linux : rnctun
                    return ni.Name.StartsWith("rnc");
                }
            });

            if (targetInterface != null)
            {
                Console.WriteLine($"[NetworkStats] Network adapter found: {targetInterface.Name} ({targetInterface.Description})");
                return true;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[NetworkStats] Error finding interface: {ex.Message}");
        }

        return false;
    }

    /// <summary>
    /// Méthode unique d'update à appeler toutes les secondes
    /// </summary>
    public static void Update()
    {
      
        // The static constructor already fills the buffers, so this only re-runs if that
        // initialization failed.
        if (!_isInitialized || sendBytesBuffer == null)
        {
            InitializeBuffers();
            if (sendBytesBuffer == null) return; 
        }

        // 1. Tenter de trouver l'interface si on ne l'a pas encore
        if (targetInterface == null)
        {
            // Zeros are still pushed while no adapter is found, so the history keeps advancing one
            // slot per call.
            if (!TryFindInterface())
            {
                // Si toujours pas trouvée, on pousse des 0 et on sort
                ShiftLeft(sendBytesBuffer);
                ShiftLeft(recvBytesBuffer);
                sendBytesBuffer[BufferSize - 1] = 0;
                recvBytesBuffer[BufferSize - 1] = 0;
                return;
            }
        }

        // 2. Récupérer les stats (Raw Bytes Total depuis l'allumage du service/interface)
        long totalSent = 0;
        long totalRecv = 0;

        // On essaie IPv4 d'abord (standard Windows/Linux)

        bool success = false;
        try
        {
            var ipv4Stats = targetInterface.GetIPv4Statistics();
            totalSent = ipv4Stats.BytesSent;
            totalRecv = ipv4Stats.BytesReceived;
            success = true;
        }
        catch { /* ignore */ }

        // Fallback IPv6 ou statistiques globales si IPv4 échoue (rare pour un tunnel)
        if (!success || (totalSent == 0 && totalRecv == 0))
        {
            try
            {
                
                var ipStats = targetInterface.GetIPStatistics();
                totalSent = ipStats.BytesSent;
                totalRecv = ipStats.BytesReceived;
                success = true;
            }
            catch (Exception) { /* ignore */ }
        }

        // 3. Calculer le delta (Debit = Octets / Temps)
        var now = DateTime.Now;
        long deltaSent = 0;
        long deltaRecv = 0;

        // On ignore le premier calcul ou si l'interface vient juste d'être trouvée 
        if (success && lastUpdateTime != DateTime.MinValue && targetInterface != null)
        {
            var diffSeconds = (now - lastUpdateTime).TotalSeconds;
            if (diffSeconds > 0) // Éviter division par 0
            {
                // Formule : (Nouveau - Ancien) / Temps
                deltaSent = (long)((totalSent - lastSentBytes) / diffSeconds);
                deltaRecv = (long)((totalRecv - lastRecvBytes) / diffSeconds);

                // Protection contre les resets de compteurs (négatifs)
                if (deltaSent < 0) deltaSent = 0;
                if (deltaRecv < 0) deltaRecv = 0;
            }
        }

        // 4. Mise à jour du Buffer sliding window
        ShiftLeft(sendBytesBuffer);
        ShiftLeft(recvBytesBuffer);

        sendBytesBuffer[BufferSize - 1] = deltaSent;
        recvBytesBuffer[BufferSize - 1] = deltaRecv;

        // 5. Sauvegarder l'état pour le prochain tour
        // A failed read keeps the last baseline, so the next rate spans the whole gap.
        if (!success) return;
        lastSentBytes = totalSent;
        lastRecvBytes = totalRecv;
        // DateTime.Now is local time, so a clock or daylight-saving change alters the measured
        // interval; a jump backward makes it non-positive, and the rate is then 0.
        lastUpdateTime = now;
    }

    // Décalage des valeurs d'une position vers la gauche
    private static void ShiftLeft(long[] array)
    {
        if (array == null) return;
        for (int i = 0; i < array.Length - 1; i++)
        {
            array[i] = array[i + 1];
        }
    }


    // Méthode utilitaire pour le calcul de moyenne
    public static double GetAverageSendRate()
    {
        if (sendBytesBuffer == null) return 0;
        // Zero entries are excluded, so the result is the mean of active seconds only. For
        // example, 59 zeros and one 600 give 600, not 10. With no positive entry the result is 0.
        return sendBytesBuffer.Where(x => x > 0).DefaultIfEmpty(0).Average();
    }

    public static double GetAverageReceiveRate()
    {
        if (recvBytesBuffer == null) return 0;
        return recvBytesBuffer.Where(x => x > 0).DefaultIfEmpty(0).Average();
    }


}



/// <summary>
/// Calls Update about once a second on a pool thread. The real period is 1000 ms plus the time
/// Update takes; Update divides by the measured time, so the drift is absorbed.
/// </summary>
public static class NetworkStatsTaskRunner
{
    private static bool _running = false;

    public static void Start()
    {
        // The check and the set are not atomic, so two concurrent Start calls can both start
        // loops.
        if (_running) return;
        _running = true;

        Task.Run(async () =>
        {
            while (_running)
            {
                try
                {
                    NetworkStats.Update();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("NetworkStats update error: " + ex.Message);
                }

                await Task.Delay(1000);
            }
        });
    }

    public static void Stop()
    {
        // The loop exits only after its current delay ends, so one more Update can still run after
        // Stop.
        _running = false;
    }
}
