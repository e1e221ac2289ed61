# Environment for running Welbeza on Mono; source it: . Installation/welbeza-env.sh
# Maps the '\' the code joins paths with (MONO_IOMAP=all), and names the System.Messaging provider:
# RabbitMQ, started by Installation/start-rabbitmq.sh (it is also Mono's default provider).
export MONO_IOMAP=all
export MONO_MESSAGING_PROVIDER=Mono.Messaging.RabbitMQ.RabbitMQMessagingProvider,Mono.Messaging.RabbitMQ
