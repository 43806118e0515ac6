/*
 * Starts and kills an external monitoring program, and reopens the sensor's serial port. The
 * process and the port are kept in static fields, so every instance shares one monitor process and
 * one port. The program path, port name and baud rate are read from App.config on each call. Only
 * a process started by StartMonitor can be ended by CloseMonitor.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;

namespace CommonLibrary
{
    /// <summary>
    /// 监控控件与感应器串口；每次请求都新建本类，所以打开的程序和串口存于静态字段
    /// </summary>
    public class MonitorBussiness
    {
        static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(MonitorBussiness));
        static Process monitor;
        static SerialPort port;

        /// <summary>
        /// 打开App.config所指的监控控件程序，本类打开的仍在运行时不再打开；运行中返回true
        /// </summary>
        public bool StartMonitor()
        {
            try
            {
                // The HasExited check lets a program that was closed or has crashed be started
                // again, instead of being treated as still running.
                if (monitor == null || monitor.HasExited)
                {
                    // The configured path is relative to the application's base directory.
                    monitor = Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["MonitorPath"]));
                }
                return true;
            }
            catch (Exception ex)
            {
                log.Error("打开监控控件失败", ex);
                return false;
            }
        }

        /// <summary>
        /// 关闭监控控件
        /// </summary>
        public void CloseMonitor()
        {
            if (monitor != null && !monitor.HasExited)
            {
                // Kill(true) also ends the processes that the monitor itself started.
                monitor.Kill(true);
            }
        }

        /// <summary>
        /// 感应器串口重连：关闭后按App.config的串口与波特率重新打开；打开时返回true
        /// </summary>
        public bool ComReBooth()
        {
            try
            {
                if (port != null)
                {
                    // The old port is closed first so that the same port name can be opened again.
                    port.Close();
                }
                // A missing or non-numeric BaudRate makes int.Parse throw. The catch below logs
                // that and returns false, just as it does for a port that fails to open.
                port = new SerialPort(ConfigurationManager.AppSettings["ComPort"], int.Parse(ConfigurationManager.AppSettings["BaudRate"]));
                port.Open();
                return true;
            }
            catch (Exception ex)
            {
                log.Error("感应器串口重连失败", ex);
                return false;
            }
        }
    }
}
