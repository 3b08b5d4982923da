// Stand-in for the Java service wrapper that DaemonController starts: it reports how it was
// started, and runs until it is killed, or exits with 1 when -daemon-path names no existing file.
import java.io.File;
import java.lang.management.ManagementFactory;

public class Wrapper {
    public static void main(String[] args) throws InterruptedException {
        for (String option : ManagementFactory.getRuntimeMXBean().getInputArguments()) {
            System.out.println("jvm: " + option);
        }
        String daemonPath = null;
        for (int i = 0; i < args.length; i++) {
            System.out.println("arg: " + args[i]);
            if (args[i].equals("-daemon-path") && i + 1 < args.length) {
                daemonPath = args[i + 1];
            }
        }
        System.out.println("user: " + System.getProperty("user.name"));
        System.out.println("dir: " + System.getProperty("user.dir"));
        System.err.println("wrapper: standing in for the service wrapper");
        if (daemonPath != null && !new File(daemonPath).exists()) {
            System.err.println("wrapper: no daemon at " + daemonPath);
            System.exit(1);
        }
        Thread.sleep(Long.MAX_VALUE);
    }
}
