/*
 * Keeps the parsed command-line options in a static property, so later code such as the discounts
 * page can read them after startup. It can also turn them back into an argument array. Parse and
 * format failures never throw out of these methods.
 */
using CommandLine;
using System.Linq;

namespace Uninstall
{
    public class CommandArgs
    {
        public static CommandArgs Value { get; private set; }

        /// <summary>
        /// 尝试解析startup的参数
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public static bool TryParseFrom(string[] args)
        {
            try
            {
                Value = Parser.Default.ParseArguments<CommandArgs>(args).Value;
                return Value != null;
            }
            catch
            {
                // Any exception from the parser leaves Value unchanged and reports false.
                return false;
            }
        }

        /// <summary>
        /// Returns an empty array when nothing was parsed or formatting throws, so callers can
        /// always pass the result on.
        /// </summary>
        public static string[] GetArgs()
        {
            if (Value == null)
            {
                return new string[0];
            }

            try
            {
                return Parser.Default.FormatCommandLineArgs(Value).ToArray();
            }
            catch
            {
                return new string[0];
            }
        }


        /// <summary>
        /// 启动时指定主程序的目录
        /// </summary>
        [Option('l', "app-location", Required = false, HelpText = "主程序的目录。")]
        public string AppLocation { get; set; }

    }
}
